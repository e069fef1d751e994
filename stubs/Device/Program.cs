// The phone as a program: boots the app against the store at --store URL (default http://127.0.0.1:5057/),
// prints each screen, and reads touches and platform events on stdin until it ends.
using System;
using System.Linq;
using Device;

var store = args.SkipWhile(a => a != "--store").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5057/";
var phone = Phone.Boot(store, firstScreen: Console.WriteLine);
Console.WriteLine(phone.Screen());
Console.WriteLine("commands: tap NAME-or-TEXT | type NAME TEXT | toggle NAME | pick NAME ITEM | back | menu | screen | wait |");
Console.WriteLine("          push JSON | notifications | tap-notification N | scan NUMBER TYPE | restart | quit");
string line;
while ((line = Console.ReadLine()) != null)
{
    var parts = line.Trim().Split(' ', 2);
    var rest = parts.Length > 1 ? parts[1].Trim() : "";
    // NAME then the rest: type and pick take a name, then the text or item (which may hold spaces).
    var (name, text) = rest.Split(' ', 2) is var two && two.Length == 2 ? (two[0], two[1]) : (rest, "");
    try
    {
        switch (parts[0])
        {
            case "": continue;
            case "quit": phone.PowerOff(); return;
            // The user closes the app and opens it again: same data, same store.
            case "restart": phone.PowerOff(); phone = Phone.Boot(store, keepData: true, firstScreen: Console.WriteLine); break;
            case "tap": phone.Tap(rest); break;
            case "type": phone.Type(name, text); break;
            case "toggle": phone.Toggle(rest); break;
            case "pick": phone.Pick(name, text); break;
            case "back": phone.Back(); break;
            case "menu": phone.Menu(); break;
            case "screen": break;
            case "wait": phone.WaitIdle(); break;
            case "push": phone.Push(rest); break;
            case "scan": phone.HoldCard(name, text); Console.WriteLine($"[phone] holding card {name} ({text}) to the camera"); continue;
            case "tap-notification": phone.TapNotification(int.Parse(rest)); break;
            case "notifications":
                var shade = phone.Notifications;
                Console.WriteLine(shade.Count == 0 ? "(no notifications)" : string.Join("\n", shade.Select((n, i) => $"{i + 1}. {n}")));
                continue;
            default: Console.WriteLine($"[phone] unknown command \"{parts[0]}\""); continue;
        }
    }
    catch (Exception e) when (e is InvalidOperationException || e is FormatException)
    {
        Console.WriteLine("[phone] " + e.Message);
    }
    Console.WriteLine(phone.Screen());
}
phone.PowerOff();
