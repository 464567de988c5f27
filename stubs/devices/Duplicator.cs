// Stand-in for the screen duplicator (Duplicator.Duplicator and WinDuplicatorOptions): the real one
// captures a display through DXGI desktop duplication, renders it with Direct3D/Direct2D into a host
// window and records it with Media Foundation, none of which is available. This stand-in keeps the
// settings it is given and neither captures, renders nor records anything.
// WinDuplicatorOptions is in the global namespace, as its caller imports no namespace for it.
using System;
using SharpDX;

public class WinDuplicatorOptions
{
    public float MaxRenderingFrameRate { get; set; }
    public float RecordingFrameRate { get; set; }
    public bool ShowCursor { get; set; }
    public bool CaptureMicrophone { get; set; }
    public bool CaptureSound { get; set; }
    public string CaptureDisplay { get; set; }
    public string OutputDirectoryPath { get; set; }

    /// <summary>The graphics adapter showing the capture display: none is found without DXGI.</summary>
    public string Adapter
    {
        get { return null; }
    }
}

namespace Duplicator
{
    public class Duplicator : IDisposable
    {
        public Duplicator(WinDuplicatorOptions options)
        {
            Options = options;
        }

        public WinDuplicatorOptions Options { get; }
        public Size2 RenderTargetSize { get; set; }
        public IntPtr RenderTargetHandle { get; set; }
        public string RecordFilePath { get; set; }

        public void StartDuplicating()
        {
        }

        public void StopDuplicating()
        {
        }

        public void StartRecording()
        {
        }

        public void StopRecording()
        {
        }

        public void Dispose()
        {
        }
    }
}
