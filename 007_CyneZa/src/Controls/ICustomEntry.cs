/*
 * Extends the MAUI IEntry contract with a read-only Padding thickness.
 */
namespace CyneZa.Controls;

public interface ICustomEntry : IEntry
{
    Thickness Padding { get; }
}
