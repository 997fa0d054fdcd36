/*
 * Contract with a single Initialize call and no other members.
 */
namespace CyneZa.Interfaces.Modules;

public interface ISharedMessagesHandler
{
    void Initialize();
}
