namespace JALRATO.Interfaces
{
    /// <summary>A business object that can be linked to as a document: "DocType#Key".</summary>
    public interface IDocLink
    {
        string GetDocLinkRef();
        string GetDocType();
    }
}
