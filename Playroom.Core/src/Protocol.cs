/*
 * Holds the message type strings used on the socket, split by direction. GameConnection.SendAsync
 * puts a Client value in the "t" field, and ServerMessage.Parse reads the "t" of each incoming
 * message into Type, to be compared with Server values.
 */
namespace Playroom.Core;

/// Tipurile mesajelor de pe soclu; trebuie să fie identice cu cele ale serverului.
public static class Protocol
{
    public static class Client
    {
        /// <summary>
        /// The same "room.list" string appears under Server, so the direction alone tells a request
        /// from its reply.
        /// </summary>
        public const string RoomList = "room.list";
        public const string RoomCreate = "room.create";
        public const string RoomJoin = "room.join";
        public const string RoomLeave = "room.leave";
        public const string RoomAddBot = "room.addBot";
        public const string RoomRemoveBot = "room.removeBot";
        public const string RoomKick = "room.kick";
        public const string RoomStart = "room.start";
        public const string RoomEndGame = "room.endGame";
        public const string GameAction = "game.action";
        public const string ChatSend = "chat.send";
        public const string StateRequest = "state.request";
        public const string Ping = "ping";
    }

    public static class Server
    {
        /// <summary>
        /// ReceiveLoopAsync matches this type to fill MyUserId and MyName from its "user" object.
        /// </summary>
        public const string Hello = "hello.ok";
        public const string Error = "error";
        public const string Presence = "presence";
        public const string RoomList = "room.list";
        public const string RoomState = "room.state";
        public const string RoomLeft = "room.left";
        public const string GameUpdate = "game.update";
        public const string Pong = "pong";
        public const string Notice = "notice";
        public const string Chat = "chat";
    }
}
