/*
 * Holds a toast's title, detail text, type and display time. The parameterless constructor gives
 * empty texts, Success and 2000 ms. The other constructor defaults to Success and 3000 ms, which
 * becomes a three-second TimeSpan.
 */
using System;

namespace GameItemTracker
{
    public class ToastInfo
    {
        public ToastInfo()
        {
            Title = "";
            Detail = "";
            ToastType = ToastType.Success;
            Duration = TimeSpan.FromMilliseconds(2000);
        }

        public ToastInfo(string title, string detail, ToastType toastType = ToastType.Success, int durationMs = 3000)
        {
            Title = title;
            Detail = detail;
            ToastType = toastType;
            Duration = TimeSpan.FromMilliseconds(durationMs);
        }

        public string Title { get; set; }
        public string Detail { get; set; }
        public ToastType ToastType { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
