// Stands in for Plugin.Share (NuGet Plugin.Share, not served here): CrossShare.Current.Share records the
// message and prints it instead of opening the system share sheet.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static IShare Current { get; set; } = new ShareImplementation();
    }

    public class ShareImplementation : IShare
    {
        /// <summary>
        /// Each shared message is kept here in call order and never cleared; the Plugin.Share
        /// ShareImplementation has no such list.
        /// </summary>
        public List<ShareMessage> Shared { get; } = new List<ShareMessage>();

        public Task<bool> Share(ShareMessage message, ShareOptions options = null)
        {
            Shared.Add(message);
            Console.WriteLine($"[share] {options?.ChooserTitle}: {message.Title} | {message.Text} | {message.Url}");
            return Task.FromResult(true);
        }
    }
}

namespace Plugin.Share.Abstractions
{
    public interface IShare
    {
        Task<bool> Share(ShareMessage message, ShareOptions options = null);
    }

    public class ShareMessage
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public string Url { get; set; }
    }

    public class ShareOptions
    {
        public string ChooserTitle { get; set; }
    }
}
