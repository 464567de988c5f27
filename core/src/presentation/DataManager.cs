/*
 * Loads and pre-warms stimulus media for presentation. DataManager walks nodes, choosing a visit
 * overload by runtime type, and hands each content item of a stimulus node to ContentCache, whose
 * single_dispatch_create overloads are also chosen at run time through dynamic. Images are decoded
 * into frozen BitmapImage objects on the given Dispatcher and kept in a static, lock-guarded cache
 * keyed by full file path, so prefetch followed by load of the same file returns the cached
 * instance. Video and other content yield null.
 */
namespace core.presentation
{
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;

using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Threading;
using System;
using core;
using core.project;
using System.Collections.Generic;
using core.util;
using core.vecmath;

////////////////////////////////////////////////////////////////////////////////

public class DataManager
{
    //--------------------------------------------------------------------------

    public DataManager(Dispatcher dispatcher)
    {
        m_dispatcher = dispatcher;
    }

    //--------------------------------------------------------------------------

    public T load<T>(StimulusContent content)
    {
        // The result is cast to T, so T must match what the chosen overload returns, e.g.
        // BitmapImage for image content.
        return ContentCache.LoadContent<T>(content, m_dispatcher);
    }
    
    //--------------------------------------------------------------------------

    public void prefetch(IReadOnlyList<Node> nodes, IProgress<double> progressCallback)
    {
        // Reports 0 first so an empty list still reports progress once; with 4 nodes the later
        // reports are 0.25, 0.5, 0.75 and 1.0.
        if (progressCallback != null)
            progressCallback.Report(0.0);
        for (int i = 0; i < nodes.Count; ++i)
        {
            prefetch(nodes[i]);
            if (progressCallback != null)
                progressCallback.Report((double)(i + 1) / (double)nodes.Count);
        }
    }
    
    //--------------------------------------------------------------------------
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void prefetch(Node node)
    {
        // The dynamic cast picks the visit overload from the node's runtime type, not its static
        // type Node.
        visit((dynamic)node);
    }   
    
    /// <summary>
    /// Node types without a matching overload land here and are ignored.
    /// </summary>
    private void visit(Node node) {} // just a fallback
    /// <summary>
    /// Resolves the presentation version and reuses the NodeStimulus path, so that version must be
    /// a NodeStimulus or the cast throws.
    /// </summary>
    private void visit(VersionedNodeStimulus node) {visit((NodeStimulus)node.getVersion(Node.For.Presentation));}
    private void visit(NodeStimulus node)
    {  
        foreach (var content in node.contents)
            ContentCache.ApplyContent(content, m_dispatcher);
    }

    //--------------------------------------------------------------------------
        
    private Dispatcher m_dispatcher;

    //--------------------------------------------------------------------------
    //--------------------------------------------------------------------------

    internal static class ContentCache
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ApplyContent(StimulusContent content, Dispatcher dispatcher)
        {
            // Dynamic dispatch selects the overload by content's runtime type; the result is
            // discarded because prefetching only fills the cache.
            single_dispatch_create((dynamic)content, dispatcher);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static T LoadContent<T>(StimulusContent content, Dispatcher dispatcher)
        {
            return (T)single_dispatch_create((dynamic)content, dispatcher);
        }   
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static BitmapImage    single_dispatch_create(StimulusContentImage content, Dispatcher dispatcher)
        {
            BitmapImage bitmap = null;
            
            string file = Serializer.getFullPath(content.resource.projectRelPath);
            Assert.assert(File.Exists(file), "DataManager",
                "Created from nonexistent image: \"{0}\"");
            
            // The lock is held only for the lookup so decoding does not block other threads.
            lock (lockable)
            {
                if (s_cachedUIImages.TryGetValue(file, out var o))
                {
                    Assert.assert(o is BitmapImage, "DataManager",
                        "Cached entry is not a BitmapImage");
                    bitmap = (BitmapImage)o;
                }
            }
            if (bitmap == null)
            {
                Assert.assert(dispatcher != null, "DataManager",
                    "No dispatcher to create the image on");
                // Bytes are read on the calling thread; only decoding runs on the dispatcher.
                var imageBytes = File.ReadAllBytes(file);
                dispatcher.Invoke(()=>
                {
                    bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // With no cache option the image reads from the MemoryStream during EndInit,
                    // which holds the whole file.
                    bitmap.CacheOption = BitmapCacheOption.None;
                    bitmap.StreamSource = new MemoryStream(imageBytes);
                    bitmap.EndInit();
                    // Freezing makes the bitmap usable from threads other than the dispatcher's.
                    bitmap.Freeze();
                });
                lock (lockable)
                {
                    // Another thread may have cached the same file while this one decoded; its
                    // entry wins so every caller gets one instance.
                    if (s_cachedUIImages.TryGetValue(file, out var c))
                        bitmap = (BitmapImage)c;
                    else
                        s_cachedUIImages.Add(file, bitmap);
                }
            }
            return bitmap;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object    single_dispatch_create(StimulusContentVideo content, Dispatcher dispatcher)
        {
            string file = Serializer.getFullPath(content.resource.projectRelPath);
            Assert.assert(File.Exists(file), "DataManager",
                "Created from nonexistent video: \"{0}\"");

            // Video content is only checked for existence; no object is produced.
            return null;
        }

        /// <summary>
        /// Fallback for content types without a specific overload.
        /// </summary>
        private static object    single_dispatch_create(StimulusContent content, Dispatcher dispatcher)
        {
            return null;
        }
        //----------------------------------------------------------------------
        
        static ContentCache()
        {
            lockable = new object();
            s_cachedUIImages = new Dictionary<string, object>();
        }
        
        private static object lockable;
        /// <summary>
        /// Keyed by full path, so different relative paths resolving to one file share an entry.
        /// </summary>
        private static Dictionary<string, object> s_cachedUIImages;
    }
}

////////////////////////////////////////////////////////////////////////////////

}
