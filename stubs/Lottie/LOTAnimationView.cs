// Stand-in for Airbnb.Lottie (no registry serves it here): a view that plays an animation read from
// its Lottie JSON. Nothing is drawn; the animation runs for the time its JSON gives, from its in
// and out frames at its frame rate, and a played-through animation reports its end.
using System;
using System.Threading.Tasks;
using AppKit;
using Foundation;

namespace Airbnb.Lottie
{
    public class LOTAnimationView : NSView
    {
        private TimeSpan _duration;

        public static LOTAnimationView AnimationFromJSON(NSDictionary animationJSON)
        {
            double Number(string key) => (animationJSON?[key] as NSNumber)?.DoubleValue ?? 0;
            var rate = Number("fr");
            var frames = Number("op") - Number("ip");
            return new LOTAnimationView
            {
                _duration = rate > 0 && frames > 0 ? TimeSpan.FromSeconds(frames / rate) : TimeSpan.Zero
            };
        }

        public bool LoopAnimation { get; set; }

        /// <summary>A looping animation plays on; otherwise completion(true) follows its duration.</summary>
        public void PlayWithCompletion(Action<bool> completion)
        {
            if (LoopAnimation)
                return;
            Task.Delay(_duration).ContinueWith(_ => InvokeOnMainThread(() => completion?.Invoke(true)));
        }
    }
}
