namespace CyneZa.DAL.Interfaces;
/// <summary>
/// An entity that has a unique identifier.
/// </summary>
public interface IEntity
{
    string Id { get; set; }
}
