// Stand-in for Acr.UserDialogs (NuGet package Acr.UserDialogs): the loading, success, error and
// alert dialogs the app shows. The default instance prints one line per dialog; the phone sets
// UserDialogs.Instance to its own.
using System;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
        void ShowSuccess(string message);
        void ShowError(string message);
        void Alert(string message, string title = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs();
    }

    class ConsoleUserDialogs : IUserDialogs
    {
        public void ShowLoading(string title = null) => Console.WriteLine($"[loading] {title}");
        public void HideLoading() => Console.WriteLine("[hide loading]");
        public void ShowSuccess(string message) => Console.WriteLine($"[success] {message}");
        public void ShowError(string message) => Console.WriteLine($"[error] {message}");
        public void Alert(string message, string title = null) => Console.WriteLine(string.IsNullOrEmpty(title) ? $"[alert] {message}" : $"[alert] {title}: {message}");
    }
}
