namespace JALRATO.Interfaces
{
    /// <summary>A business object whose captions, tips and highlighting depend on its data.</summary>
    public interface ISupportDynamicCaption
    {
        string GetCaption(string key);
        string GetToolTips(string key);
        bool HighLight(string key);
    }
}
