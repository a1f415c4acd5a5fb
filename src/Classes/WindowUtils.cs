/*
 * Starts and stops an endless opacity pulse on a UI element, used to flag a notification.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace MelleVio.Classes
{
    /// <summary>
    /// WPFWindowのラッパクラス
    /// </summary>    
    public class WindowUtils
    {
        #region 静的メソッド

        /// <summary>
        /// 通知中の点滅
        /// </summary>
        /// <param name="target"></param>
        public static void StartBlink( UIElement target )
        {
            // Fades from full opacity to 0.2 over one second. With AutoReverse, each full cycle
            // takes two seconds.
            DoubleAnimation animation = new DoubleAnimation(
                1.0,
                0.2,
                new TimeSpan( 0, 0, 1 ) );

            animation.RepeatBehavior = RepeatBehavior.Forever;
            animation.AutoReverse = true;
            target.BeginAnimation( UIElement.OpacityProperty, animation );
        }

        /// <summary>
        /// 通知中の点滅終了
        /// </summary>
        /// <param name="target"></param>
        public static void EndBlink( UIElement target )
        {
            // Passing null removes the animation, so opacity returns to its non-animated value.
            target.BeginAnimation( UIElement.OpacityProperty, null );
        }

        #endregion
    }
}
