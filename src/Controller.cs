/*
 * Base controller for this game's screens, adding nothing to MyEngine.Controller.
 */
namespace SOLLAZO
{
    public class Controller : MyEngine.Controller
    {
    }
}
