// Stand-in for Silverlight for Windows Phone: storyboards and animations, run on the host's clock.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Threading;
using WindowsPhone.Xaml;

namespace System.Windows.Media.Animation
{
    /// <summary>
    /// At Begin, a storyboard claims one dependency property for each child timeline. Each TickAll
    /// then evaluates every running storyboard's children against the time since its Begin and sets
    /// the results as animated values. Easing shapes only DoubleAnimation's progress.
    /// </summary>
    public interface IEasingFunction
    {
        double Ease(double normalizedTime);
    }

    public enum EasingMode { EaseOut, EaseIn, EaseInOut }

    /// <summary>EaseIn is the curve itself; EaseOut and EaseInOut are made from it.</summary>
    public abstract class EasingFunctionBase : DependencyObject, IEasingFunction
    {
        public EasingMode EasingMode { get; set; } = EasingMode.EaseOut;

        public double Ease(double normalizedTime)
        {
            switch (EasingMode)
            {
                case EasingMode.EaseIn: return EaseInCore(normalizedTime);
                case EasingMode.EaseOut: return 1 - EaseInCore(1 - normalizedTime);
                default:
                    return normalizedTime < 0.5 ? EaseInCore(normalizedTime * 2) / 2 : 1 - EaseInCore((1 - normalizedTime) * 2) / 2;
            }
        }

        protected abstract double EaseInCore(double normalizedTime);
    }

    public sealed class CubicEase : EasingFunctionBase
    {
        protected override double EaseInCore(double normalizedTime) => normalizedTime * normalizedTime * normalizedTime;
    }

    public sealed class PowerEase : EasingFunctionBase
    {
        public double Power { get; set; } = 2;
        protected override double EaseInCore(double normalizedTime) => Math.Pow(Math.Max(0, normalizedTime), Math.Max(0, Power));
    }

    public struct KeyTime
    {
        public static KeyTime FromTimeSpan(TimeSpan timeSpan) => new KeyTime { TimeSpan = timeSpan };
        public TimeSpan TimeSpan { get; private set; }
    }

    public sealed class TimelineCollection : Collection<Timeline> { }

    /// <summary>
    /// A timeline animates one property, found at Begin from its target (SetTarget, else
    /// TargetName in the storyboard's name scope or root) and its PropertyPath. It starts at
    /// BeginTime, from the value the property then has; its value shows through the property's
    /// getter and holds after the end.
    /// </summary>
    public abstract class Timeline : DependencyObject
    {
        internal DependencyObject Target;
        internal string TargetName;
        internal PropertyPath TargetProperty;
        DependencyObject animated;
        DependencyProperty property;
        bool started;
        object startValue;

        /// <summary>
        /// There is no RepeatBehavior, AutoReverse, SpeedRatio or FillBehavior. Every timeline
        /// plays once, forward, and keeps its last value, which in Silverlight happens only with
        /// the defaults.
        /// </summary>
        public TimeSpan? BeginTime { get; set; } = TimeSpan.Zero;
        public Duration Duration { get; set; }

        /// <summary>The length when Duration is Automatic.</summary>
        internal virtual TimeSpan NaturalDuration => TimeSpan.Zero;
        internal TimeSpan ActiveDuration => Duration.HasTimeSpan ? Duration.TimeSpan : NaturalDuration;
        internal TimeSpan End => (BeginTime ?? TimeSpan.Zero) + ActiveDuration;

        internal virtual object Evaluate(TimeSpan time, object from) => from;

        internal void Claim(Storyboard storyboard, FrameworkElement root)
        {
            started = false;
            (animated, property) = (null, null);
            var target = Target ?? storyboard.Target;
            var name = TargetName ?? storyboard.TargetName;
            if (target == null && name != null)
            {
                object found = null;
                if (storyboard.Scope?.TryGetValue(name, out found) != true) found = root?.FindName(name);
                target = found as DependencyObject;
            }
            var path = TargetProperty ?? storyboard.TargetProperty;
            // A target or property that cannot be found only raises a warning and is skipped,
            // where Silverlight's Storyboard.Begin throws an InvalidOperationException.
            if (target == null || path == null)
            {
                XamlLoader.Warn($"animation target '{name}' or its property not found");
                return;
            }
            var steps = path.Steps().ToList();
            for (int i = 0; i < steps.Count - 1 && target != null; i++)
                target = PropertyPathWalker.Step(target, steps[i]) as DependencyObject;
            var dp = target == null || steps.Count == 0 ? null : PropertyPathWalker.FindProperty(target, steps[^1]);
            // Here too, an unresolved property path only raises a warning instead of throwing.
            if (dp == null)
            {
                XamlLoader.Warn($"animated property '{path.Path}' not found");
                return;
            }
            (animated, property) = (target, dp);
            target.ClaimAnimation(dp, this);
        }

        /// <summary>Applies the value at <paramref name="time"/> since the storyboard began.</summary>
        internal void Apply(TimeSpan time)
        {
            var local = time - (BeginTime ?? TimeSpan.Zero);
            if (animated == null || local < TimeSpan.Zero) return;
            if (!started)
            {
                started = true;
                startValue = animated.GetValue(property);
            }
            var value = Evaluate(local < ActiveDuration ? local : ActiveDuration, startValue);
            if (value is string s && property.PropertyType != typeof(string) && property.PropertyType != typeof(object))
                value = XamlValues.Convert(s, property.PropertyType);
            animated.SetAnimatedValue(property, value, this);
        }

        internal void Release() => animated?.ReleaseAnimation(property, this);
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public IEasingFunction EasingFunction { get; set; }

        internal override TimeSpan NaturalDuration => TimeSpan.FromSeconds(1);

        internal override object Evaluate(TimeSpan time, object from)
        {
            var start = From ?? Convert.ToDouble(from);
            var end = To ?? Convert.ToDouble(from);
            var length = ActiveDuration.TotalMilliseconds;
            var progress = length <= 0 ? 1 : Math.Min(1, time.TotalMilliseconds / length);
            if (EasingFunction != null) progress = EasingFunction.Ease(progress);
            return start + (end - start) * progress;
        }
    }

    public abstract class DoubleKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public double Value { get; set; }
    }

    /// <summary>Interpolates linearly (its easing is ignored).</summary>
    public sealed class EasingDoubleKeyFrame : DoubleKeyFrame
    {
        public IEasingFunction EasingFunction { get; set; }
    }

    [ContentProperty("KeyFrames")]
    public sealed class DoubleAnimationUsingKeyFrames : Timeline
    {
        public Collection<DoubleKeyFrame> KeyFrames { get; } = new Collection<DoubleKeyFrame>();

        internal override TimeSpan NaturalDuration => KeyFrames.Count == 0 ? TimeSpan.Zero : KeyFrames.Max(k => k.KeyTime.TimeSpan);

        internal override object Evaluate(TimeSpan time, object from)
        {
            var (lastTime, lastValue) = (TimeSpan.Zero, Convert.ToDouble(from));
            foreach (var frame in KeyFrames.OrderBy(k => k.KeyTime.TimeSpan))
            {
                var at = frame.KeyTime.TimeSpan;
                if (time < at)
                    return lastValue + (frame.Value - lastValue) * (time - lastTime).TotalMilliseconds / (at - lastTime).TotalMilliseconds;
                (lastTime, lastValue) = (at, frame.Value);
            }
            return lastValue;
        }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        public KeyTime KeyTime { get; set; }
        public object Value { get; set; }
    }

    public sealed class DiscreteObjectKeyFrame : ObjectKeyFrame { }

    [ContentProperty("KeyFrames")]
    public sealed class ObjectAnimationUsingKeyFrames : Timeline
    {
        public Collection<ObjectKeyFrame> KeyFrames { get; } = new Collection<ObjectKeyFrame>();

        internal override TimeSpan NaturalDuration => KeyFrames.Count == 0 ? TimeSpan.Zero : KeyFrames.Max(k => k.KeyTime.TimeSpan);

        internal override object Evaluate(TimeSpan time, object from)
        {
            var frame = KeyFrames.Where(k => k.KeyTime.TimeSpan <= time).OrderBy(k => k.KeyTime.TimeSpan).LastOrDefault();
            return frame != null ? frame.Value : from;
        }
    }

    /// <summary>
    /// Begin takes over its properties (a storyboard begun later on the same property takes over
    /// from it), applies the values at once and then on each round of the host's pump; once its
    /// Duration (or its children's end) has passed, Completed is queued on the dispatcher, so it is
    /// never raised inside Begin or SkipToFill. Begin again restarts it; Stop releases its values.
    /// </summary>
    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        static readonly List<Storyboard> running = new List<Storyboard>();
        TimeSpan began;
        int run;
        bool isRunning;

        public TimelineCollection Children { get; } = new TimelineCollection();
        public event EventHandler Completed;

        /// <summary>Where a XAML storyboard's TargetNames are looked up (set by the loader).</summary>
        internal NameScope Scope { get; set; }

        internal override TimeSpan NaturalDuration => Children.Count == 0 ? TimeSpan.Zero : Children.Max(c => c.End);

        public static void SetTarget(Timeline timeline, DependencyObject target) => timeline.Target = target;
        public static void SetTargetName(Timeline element, string name) => element.TargetName = name;
        public static void SetTargetProperty(Timeline element, PropertyPath path) => element.TargetProperty = path;

        /// <summary>
        /// Silverlight's Storyboard also has Pause, Resume, Seek and GetCurrentState; this one can
        /// only begin, stop and skip to fill.
        /// </summary>
        public void Begin() => Begin(null);

        internal void Begin(FrameworkElement root)
        {
            run++;
            foreach (var child in Children) child.Claim(this, root);
            began = Clock.Now;
            if (!isRunning) running.Add(this);
            isRunning = true;
            Tick(began);
        }

        public void Stop()
        {
            run++;
            foreach (var child in Children) child.Release();
            running.Remove(this);
            isRunning = false;
        }

        /// <summary>Jumps to the end values at once; Completed still comes later, queued.</summary>
        public void SkipToFill()
        {
            if (!isRunning) return;
            foreach (var child in Children) child.Apply(child.End);
            Finish();
        }

        internal static void TickAll(TimeSpan now)
        {
            foreach (var storyboard in running.ToList())
                if (storyboard.isRunning) Dispatcher.Run(() => storyboard.Tick(now));
        }

        void Tick(TimeSpan now)
        {
            var time = now - began;
            foreach (var child in Children) child.Apply(time);
            if (time >= ActiveDuration) Finish();
        }

        void Finish()
        {
            running.Remove(this);
            isRunning = false;
            var finished = run;
            Dispatcher.Main.BeginInvoke(() =>
            {
                if (run == finished && !isRunning) Completed?.Invoke(this, EventArgs.Empty);
            });
        }
    }

    /// <summary>Steps along a PropertyPath: dependency properties by name (also attached ones by
    /// their owner type), else CLR properties, and list indexes.</summary>
    internal static class PropertyPathWalker
    {
        internal static DependencyProperty FindProperty(object target, (string Owner, string Name, int Index) step)
        {
            if (step.Name == null) return null;
            var dp = DependencyProperty.Find(target.GetType(), step.Name);
            if (dp == null && step.Owner != null)
            {
                var owner = XamlTypes.Presentation(step.Owner);
                if (owner != null) dp = DependencyProperty.Find(owner, step.Name);
            }
            return dp;
        }

        internal static object Step(object target, (string Owner, string Name, int Index) step)
        {
            if (target == null) return null;
            if (step.Index >= 0) return target is IList list && step.Index < list.Count ? list[step.Index] : null;
            if (target is DependencyObject d && FindProperty(d, step) is DependencyProperty dp) return d.GetValue(dp);
            return DependencyObject.FindClrProperty(target.GetType(), step.Name)?.GetValue(target);
        }
    }
}
