/*
 * Declares an empty interface; implementing it adds no members.
 */
namespace Ixsavio.Sdk.Features
{
    public interface ILineFrequency
    {
    }
}
