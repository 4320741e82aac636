/*
 * Estimates the typical duration of a repeated step in performance-counter ticks. Start and Finish
 * bracket each step. Once the measuring window has passed, the next Start sets CurrentPerformance
 * from the steps counted, raises PerformanceUpdated and begins a new window. Pause and Resume
 * shift the step start so paused time is left out.
 */
using System;
using Ixrodor.Win32;

namespace Ixrodor.Overlay
{
    class PerformanceWatch
    {
        public delegate void PerformanceWatchHandler(PerformanceWatch watch);
        public event PerformanceWatchHandler PerformanceUpdated;

        readonly long duration;
        long current; // ここまでのパフォーマンス
        int count;  // これまでの積分回数
        long sum;   // これまでの積分時間
        long min;   // これまでの最小時間
        long t0;    // 積分開始
        long ts;    // ステップ開始
        long tp;    // ポーズ開始

        public PerformanceWatch(TimeSpan duration, long initialDuration)
        {
            // Window length converted from seconds to counter ticks.
            this.duration = (long)(Kernel32.PerformanceFrequency * duration.TotalSeconds);
            current = initialDuration;
        }

        public long CurrentPerformance { get { return current; } }
        /// <summary>
        /// Counter frequency divided by the step length, e.g. 10,000,000 / 166,667 is about 60.
        /// </summary>
        public double CurrentFrameRate { get { return 1 / ((double)current / Kernel32.PerformanceFrequency); } }

        public void Start()
        {
            Kernel32.QueryPerformanceCounter(out ts);
            if ((ts - t0) >= duration)
            {
                if (count > 0)
                {
                    long ave = sum / count;
                    // Midpoint of the average and the fastest step, e.g. an average of 200 and a
                    // minimum of 100 give 150.
                    current = (ave + min) / 2;
                }
                else
                {
                    // t0 starts at zero, so the first Start can close a window with no steps
                    // counted; current then becomes the window length itself.
                    current = duration;
                }
                if (PerformanceUpdated != null)
                    PerformanceUpdated(this);
                count = 0;
                sum = 0;
                min = long.MaxValue;
                Kernel32.QueryPerformanceCounter(out t0);
                ts = t0;
            }
        }
        public void Finish()
        {
            long te; // ステップ終了
            Kernel32.QueryPerformanceCounter(out te);
            long step = te - ts;
            count++;
            sum += step;
            if (min > step)
                min = step;
        }
        public void Pause()
        {
            Kernel32.QueryPerformanceCounter(out tp);
        }
        public void Resume()
        {
            long to; // まえポーズ終了
            Kernel32.QueryPerformanceCounter(out to);
            // 後続の処理ステップ時間にpause時間を含まないように、あらかじめ原点をずらしておく.
            // ゆえに、次のstart数と来てstep時間は本来の計測状態に留まる.
            ts += (to - tp);
        }
    }
}
