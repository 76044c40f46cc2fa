// Stand-in for ZXing.Net.Mobile and ZXing.Net.Mobile.Forms: the barcode scanner page. Decoding results are the real
// ZXing.Net package's `ZXing.Result`.
// Host-facing: ZXing.Mobile.ScannerFeed.Codes is the queue of codes that the camera "sees". While a ZXingScannerPage is
// on screen and scanning, it looks at the queue every 200 ms and raises OnScanResult with each code it takes (as a
// QR code); nothing queued, it goes on scanning until the user leaves the page.
using System;
using System.Collections.Concurrent;
using System.Text;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public static class ScannerFeed
    {
        public static readonly ConcurrentQueue<string> Codes = new ConcurrentQueue<string>();
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (!IsScanning || !IsAppearing) return false;
                if (ScannerFeed.Codes.TryDequeue(out var code))
                    OnScanResult?.Invoke(new Result(code, Encoding.UTF8.GetBytes(code), new ResultPoint[0], BarcodeFormat.QR_CODE));
                return IsScanning && IsAppearing;
            });
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }
    }
}
