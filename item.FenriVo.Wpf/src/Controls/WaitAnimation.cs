/*
 * Spins its content without end: each time the template is applied, a fresh RotateTransform
 * replaces RenderTransform. Its angle is animated to 360 degrees once per second, turning about
 * RenderTransformOrigin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace item.FenriVo.Wpf.Controls
{
    public class WaitAnimation : ContentControl
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            DoubleAnimation myAnimation = new DoubleAnimation(360, new Duration(TimeSpan.FromSeconds(1.0)));
            myAnimation.RepeatBehavior = RepeatBehavior.Forever;

            RotateTransform myRotateTransform = new RotateTransform();
            this.RenderTransform = myRotateTransform;
            myRotateTransform.BeginAnimation(RotateTransform.AngleProperty, myAnimation);
        }
    }
}
