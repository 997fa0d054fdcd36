namespace CyneZa.MasterKey;

/// <summary>Persists the entry that holds the wrapped master key.</summary>
public interface IWrapEntryStore
{
    /// <summary>
    /// The entry is a string, so any binary content must be text-encoded before Write.
    /// </summary>
    string Read();

    void Write(string entry);

    void Delete();
}
