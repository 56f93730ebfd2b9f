// Un exemplu scurt pentru Playroom.Core: autentificare (cu înregistrare întâi, dacă se dau mailul
// și codul), profil, soclu, ping și un rând de chat, apoi ieșirea din cont.
// dotnet run --project example -- ADRESA NUME PAROLA [MAIL COD]
using Playroom.Core;

if (args.Length is not (3 or 5))
{
    Console.Error.WriteLine("usage: ADDRESS NAME PASSWORD [EMAIL CODE]");
    return 2;
}

var conn = new GameConnection(args[0]);
var hello = new TaskCompletionSource();
var chat = new TaskCompletionSource();
var lost = new TaskCompletionSource();
var closed = new TaskCompletionSource();
conn.MessageReceived += m =>
{
    Console.WriteLine($"received {m.Type}: {m.Body}");
    if (m.Type == Protocol.Server.Hello) hello.TrySetResult();
    if (m.Type == Protocol.Server.Chat) chat.TrySetResult();
};
conn.ConnectionLost += reason => { Console.WriteLine($"ConnectionLost: {reason}"); lost.TrySetResult(); };
conn.Closed += reason => { Console.WriteLine($"Closed: {reason}"); closed.TrySetResult(); };
var wait = TimeSpan.FromSeconds(10);

if (args.Length == 5)
    Console.WriteLine($"RegisterAsync: {await conn.RegisterAsync(args[1], args[2], args[3], args[4])}");
var login = await conn.LoginAsync(args[1], args[2]);
Console.WriteLine($"LoginAsync: {login}");
if (!login.Success)
{
    await conn.DisposeAsync();
    return 1;
}
Console.WriteLine($"UpdateLanguageAsync(en): {await conn.UpdateLanguageAsync("en")}");
Console.WriteLine($"UpdateVolumeAsync(0.8): {await conn.UpdateVolumeAsync(0.8)}");

await conn.ConnectAsync();
await hello.Task.WaitAsync(wait);
Console.WriteLine($"I am {conn.MyName} (id {conn.MyUserId})");
Console.WriteLine($"SendAsync(ping): {await conn.SendAsync(Protocol.Client.Ping)}");
Console.WriteLine($"SendAsync(chat.send): {await conn.SendAsync(Protocol.Client.ChatSend,
    new Dictionary<string, object?> { ["text"] = "Salut!" })}");
await chat.Task.WaitAsync(wait);

// Ieșirea din cont închide soclul; conexiunea încearcă să revină până la DisposeAsync.
Console.WriteLine($"LogoutAsync: {await conn.LogoutAsync()}");
await lost.Task.WaitAsync(wait);
await conn.DisposeAsync();
await closed.Task.WaitAsync(wait);
return 0;
