/*
 * Game-side view service that adds nothing to its MyEngine base class.
 */
namespace SOLLAZO
{
    public sealed class ViewService : MyEngine.ViewService
    {
    }
}
