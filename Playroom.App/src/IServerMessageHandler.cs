using Playroom.Core;

namespace Playroom.App
{
    /// <summary>Receives the messages that come from the server.</summary>
    public interface IServerMessageHandler
    {
        /// <summary>
        /// Implementations receive every server message through this single entry point.
        /// </summary>
        void OnServerMessage(ServerMessage message);
    }
}
