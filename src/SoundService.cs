/*
 * Game-side sound service that adds nothing to its MyEngine base class.
 */
using MyEngine;

namespace SOLLAZO
{
    public sealed class SoundService : MyEngine.SoundService
    {
    }
}
