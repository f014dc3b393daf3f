/*
 * Plays a looping frame animation on a WPF Image. All frame paths are loaded into bitmaps up
 * front, the first frame is shown at once, and a DispatcherTimer on the image's own dispatcher
 * swaps the Source every 100 ms.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace VelleLio
{
    /// <summary>
    /// 序列帧动画
    /// </summary>
    public static class AnimManage
    {
        /// <summary>
        /// 在图片上按顺序循环播放帧图片，每秒约10帧
        /// </summary>
        public static void AddEffect(Image image, List<string> frames)
        {
            List<BitmapImage> bitmaps = new List<BitmapImage>();
            foreach (string frame in frames)
            {
                // Each path must be an absolute URI, or the Uri constructor throws.
                bitmaps.Add(new BitmapImage(new Uri(frame)));
            }
            // An empty list leaves the image untouched and starts no timer.
            if (bitmaps.Count < 1)
            {
                return;
            }
            int index = 0;
            image.Source = bitmaps[index];
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render, image.Dispatcher);
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += delegate
            {
                // The index wraps around: with 3 frames it goes 1, 2, 0, 1, …
                index = (index + 1) % bitmaps.Count;
                image.Source = bitmaps[index];
            };
            timer.Start();
        }
    }
}
