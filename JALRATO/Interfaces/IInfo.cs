namespace JALRATO.Interfaces
{
    /// <summary>An item of a lookup list.</summary>
    public interface IInfo
    {
        string Code { get; }
        string Description { get; }
        string Lookup { get; }
        string Status { get; }
    }
}
