/*
 * Draws a horizontal travel axis with a draggable null-point marker and an animated carriage,
 * mapping distances in drive units onto fixed pixel ranges. Values arrive through dependency
 * properties, and many of their change callbacks call UpdateControl. UpdateControl first clamps
 * the inputs in CalculateValues, then turns them into 0..1 fractions and pixel offsets in
 * RecalculatePosition, and then writes margins, labels, widths and visibilities. The null point
 * can also be set by dragging the thumb or typing into the text box; both paths assign
 * NullPosition, whose change callback redraws. InternalChange stops the writes made while clamping
 * from re-entering UpdateControl, and NullPointChanged forces the text box to be rewritten.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace item.FenriVo.Wpf.Controls
{
	/// <summary>
	/// Interaction logic for ILMUControlSide.xaml
	/// </summary>
	public partial class ILMUControlSide : UserControl
	{
		#region Fields & Properties

		/// <summary>
		/// Half of the null-marker's pixel travel in endswitch view: its left margin runs from -340
		/// to +340, a span of 680 pixels.
		/// </summary>
		private const double Fahrweg_NullPoint_Endswitch = 340;
		/// <summary>
		/// Half of the null-marker's pixel travel when the endswitch view is off, giving a range of
		/// -300 to +300.
		/// </summary>
		private const double Fahrweg_NullPoint_NoEndswitch = 300;
		/// <summary>
		/// Half of the carriage's pixel travel, used in both views, so its margin runs from -300 to
		/// +300.
		/// </summary>
		private const double Fahrweg_Schlitten = 300;
		/// <summary>
		/// Scale for the two in-between lines in endswitch view; a line's width is this times the
		/// fraction of the axis on its side.
		/// </summary>
		private const double MaxWidthLines_Endswitch = 338;
		private const double MaxWidthLines_NoEndswitch = 300;
		/// <summary>
		/// Left margin of the null-point marker in pixels. RecalculatePosition sets it and
		/// MoveThumb_DragDelta shifts it while dragging.
		/// </summary>
		private double NullPosition_CurrentX;
		/// <summary>
		/// NullPosition as a fraction 0..1 of the usable span (TotalDistance minus both safety
		/// margins); it drives the marker position, the widths and the visibility thresholds.
		/// </summary>
		private double NullPosition_Percentage;
		/// <summary>
		/// Target left margin of the carriage; UpdateControl animates the carriage towards it.
		/// </summary>
		private double ActualPosition_CurrentX;
		/// <summary>
		/// ActualPosition as a fraction of the usable span, clamped to 0..1 even when
		/// ActualPosition itself lies outside the span.
		/// </summary>
		private double ActualPosition_Percentage;

		/// <summary>
		/// Binds two-way by default, so a value clamped in CalculateValues is written back to a
		/// bound source.
		/// </summary>
		public static readonly DependencyProperty NullPositionProperty = DependencyProperty.Register(
		"NullPosition", typeof(double), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnNullPositionPropertyChanged));

		/// <summary>
		/// ActualPosition is never clamped itself; only its fraction is limited, so the carriage
		/// stops at either end of the axis.
		/// </summary>
		public static readonly DependencyProperty ActualPositionProperty = DependencyProperty.Register(
		"ActualPosition", typeof(double), typeof(ILMUControlSide), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnPropertyUpdated));

		/// <summary>
		/// Total length in drive units. CalculateValues raises it to at least SafetyLeft +
		/// SafetyRight + 10 and writes the result back through the binding.
		/// </summary>
		public static readonly DependencyProperty TotalDistanceProperty = DependencyProperty.Register(
		"TotalDistance", typeof(double), typeof(ILMUControlSide), new FrameworkPropertyMetadata(1000000.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPropertyUpdated));

		/// <summary>
		/// Subtracted with SafetyRight from TotalDistance to get the usable span that all positions
		/// refer to.
		/// </summary>
		public static readonly DependencyProperty SafetyLeftProperty = DependencyProperty.Register(
		"SafetyLeft", typeof(double), typeof(ILMUControlSide), new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.None, OnPropertyUpdated));

		public static readonly DependencyProperty SafetyRightProperty = DependencyProperty.Register(
		"SafetyRight", typeof(double), typeof(ILMUControlSide), new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.None, OnPropertyUpdated));

		/// <summary>
		/// If this property is set to false, the Nullpoint is no longer updated when MoveThumb_DragDelta is called.
		/// </summary>
		public static readonly DependencyProperty NullPointIsEditableProperty = DependencyProperty.Register(
		"NullPointIsEditable", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.None, OnNullPointIsEditablePropertyChanged));

		/// <summary>
		/// Manages whether the actual position is showed or hidden
		/// </summary>
		public static readonly DependencyProperty Show_ActualPositionProperty = DependencyProperty.Register(
		"Show_ActualPosition", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPropertyUpdated));

		/// <summary>
		/// True => This object is used for displaying an endswitch drive, False => This object is not used for an endswitch drive
		/// </summary>
		public static readonly DependencyProperty Show_EndswitchViewProperty = DependencyProperty.Register(
		"Show_EndswitchView", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.None, OnShow_EndswitchViewPropertyChanged));

		/// <summary>
		/// Manages whether the element (and position) is showed or hidden
		/// </summary>
		public static readonly DependencyProperty Show_NullPointProperty = DependencyProperty.Register(
		"Show_NullPoint", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.None, OnPropertyUpdated));

		/// <summary>
		/// Determines, whether the Software-Endswitch-Label is visible or invisible
		/// </summary>
		public static readonly DependencyProperty Show_SWEndSwitchLabelProperty = DependencyProperty.Register(
		"Show_SWEndSwitchLabel", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.None, OnPropertyUpdated));

		/// <summary>
		/// Determines, whether the Hardware-Endswitch-Label is visible or invisible
		/// </summary>
		public static readonly DependencyProperty Show_HWEndSwitchLabelProperty = DependencyProperty.Register(
		"Show_HWEndSwitchLabel", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPropertyUpdated));

		/// <summary>
		/// Determines, whether the Software-Endswitch-Arrows are visible or invisible
		/// </summary>
		public static readonly DependencyProperty Show_SWEndSwitchArrowsProperty = DependencyProperty.Register(
		"Show_SWEndSwitchArrows", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.None, OnPropertyUpdated));

		/// <summary>
		/// Determines, whether the Hardware-Endswitch-Arrows are visible or invisible
		/// </summary>
		public static readonly DependencyProperty Show_HWEndSwitchArrowsProperty = DependencyProperty.Register(
		"Show_HWEndSwitchArrows", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.None, OnPropertyUpdated));

		/// <summary>
		/// Determines, whether the Software-Endswitch-Box is visible or invisible
		/// </summary>
		public static readonly DependencyProperty Show_SWEndSwitchBoxProperty = DependencyProperty.Register(
		"Show_SWEndSwitchBox", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.None, OnPropertyUpdated));

		/// <summary>
		/// Determines, whether the Hardware-Endswitch-Box is visible or invisible
		/// </summary>
		public static readonly DependencyProperty Show_HWEndSwitchBoxProperty = DependencyProperty.Register(
		"Show_HWEndSwitchBox", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.None, OnPropertyUpdated));

		/// <summary>
		/// Determines, whether the Direction Indicator (Forward) is visible or invisible
		/// </summary>
		public static readonly DependencyProperty Show_DirectionSelectionProperty = DependencyProperty.Register(
		"Show_DirectionSelection", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.None, OnPropertyUpdated));

		/// <summary>
		/// Determines, whether the Reference Direction Indicator (Referencing) is visible or invisible
		/// </summary>
		public static readonly DependencyProperty Show_ReferencingDirectionSelectionProperty = DependencyProperty.Register(
		"Show_ReferencingDirectionSelection", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.None, OnPropertyUpdated));

		/// <summary>
		/// Determines, whether the Usable length is visible or invisible
		/// </summary>
		public static readonly DependencyProperty Show_UsableDistanceProperty = DependencyProperty.Register(
		"Show_UsableDistance", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.None, OnPropertyUpdated));

		/// <summary>
		/// Define the direction (left to right or right to left)
		/// </summary>
		public static readonly DependencyProperty IsLeftForwardProperty = DependencyProperty.Register(
		"IsLeftForward", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsLeftForwardChanged));

		/// <summary>
		/// Define the direction of the reference run (positive, start in left corner facing right <=> left)
		/// </summary>
		public static readonly DependencyProperty IsPositiveReferencingProperty = DependencyProperty.Register(
		"IsPositiveReferencing", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsPositiveReferencingChanged));

		/// <summary>
		/// Location of the icon of the reference direction
		/// </summary>
		public static readonly DependencyProperty IsLeftReferencingProperty = DependencyProperty.Register(
		"IsLeftReferencing", typeof(bool), typeof(ILMUControlSide), new FrameworkPropertyMetadata(
		true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Text for labelling the forward direction icon
		/// </summary>
		public static readonly DependencyProperty ForwardTextProperty = DependencyProperty.Register(
		"ForwardText", typeof(string), typeof(ILMUControlSide), new PropertyMetadata("Forward"));

		/// <summary>
		/// Text for labelling the reference movement
		/// </summary>
		public static readonly DependencyProperty ReferenceTextProperty = DependencyProperty.Register(
		"ReferenceText", typeof(string), typeof(ILMUControlSide), new PropertyMetadata("Referencing"));

		/// <summary>
		/// Text for the label "Usable"
		/// </summary>
		public static readonly DependencyProperty UsableTextProperty = DependencyProperty.Register(
		"UsableText", typeof(string), typeof(ILMUControlSide), new FrameworkPropertyMetadata("Usable", FrameworkPropertyMetadataOptions.None, OnPropertyUpdated));

		/// <summary>
		/// Text for the label "SW EndSwitch"
		/// </summary>
		public static readonly DependencyProperty SWEndSwitchTextProperty = DependencyProperty.Register(
		"SWEndSwitchText", typeof(string), typeof(ILMUControlSide), new PropertyMetadata("SW EndSwitch"));

		/// <summary>
		/// Text for the label "HW EndSwitch"
		/// </summary>
		public static readonly DependencyProperty HWEndSwitchTextProperty = DependencyProperty.Register(
		"HWEndSwitchText", typeof(string), typeof(ILMUControlSide), new PropertyMetadata("HW EndSwitch"));

		/// <summary>
		/// The CLR wrappers only forward to GetValue and SetValue. XAML and bindings set the
		/// dependency properties directly, so any reaction to a change belongs in the change
		/// callbacks, not here.
		/// </summary>
		public bool Show_DirectionSelection
		{
			get { return (bool)GetValue(Show_DirectionSelectionProperty); }
			set { SetValue(Show_DirectionSelectionProperty, value); }
		}

		public bool Show_ReferencingDirectionSelection
		{
			get { return (bool)GetValue(Show_ReferencingDirectionSelectionProperty); }
			set { SetValue(Show_ReferencingDirectionSelectionProperty, value); }
		}

		public double TotalDistance
		{
			get { return (double)GetValue(TotalDistanceProperty); }
			set
			{
				// The equality check only affects code that uses this wrapper; the change callback
				// itself runs only when the value really changes.
				if(value == this.TotalDistance)
					return;
				SetValue(TotalDistanceProperty, value);
			}
		}

		public bool NullPointIsEditable
		{
			get { return (bool)GetValue(NullPointIsEditableProperty); }
			set { SetValue(NullPointIsEditableProperty, value); }
		}

		public bool Show_UsableDistance
		{
			get { return (bool)GetValue(Show_UsableDistanceProperty); }
			set { SetValue(Show_UsableDistanceProperty, value); }
		}

		public bool Show_SWEndSwitchLabel
		{
			get { return (bool)GetValue(Show_SWEndSwitchLabelProperty); }
			set { SetValue(Show_SWEndSwitchLabelProperty, value); }
		}

		public bool Show_HWEndSwitchLabel
		{
			get { return (bool)GetValue(Show_HWEndSwitchLabelProperty); }
			set { SetValue(Show_HWEndSwitchLabelProperty, value); }
		}

		public bool Show_SWEndSwitchBox
		{
			get { return (bool)GetValue(Show_SWEndSwitchBoxProperty); }
			set { SetValue(Show_SWEndSwitchBoxProperty, value); }
		}

		public bool Show_HWEndSwitchBox
		{
			get { return (bool)GetValue(Show_HWEndSwitchBoxProperty); }
			set { SetValue(Show_HWEndSwitchBoxProperty, value); }
		}

		public bool Show_SWEndSwitchArrows
		{
			get { return (bool)GetValue(Show_SWEndSwitchArrowsProperty); }
			set { SetValue(Show_SWEndSwitchArrowsProperty, value); }
		}

		public bool Show_HWEndSwitchArrows
		{
			get { return (bool)GetValue(Show_HWEndSwitchArrowsProperty); }
			set { SetValue(Show_HWEndSwitchArrowsProperty, value); }
		}

		public bool Show_ActualPosition
		{
			get { return (bool)GetValue(Show_ActualPositionProperty); }
			set { SetValue(Show_ActualPositionProperty, value); }
		}

		public bool Show_EndswitchView
		{
			get { return (bool)GetValue(Show_EndswitchViewProperty); }
			set { SetValue(Show_EndswitchViewProperty, value); }
		}

		public bool IsLeftForward
		{
			get { return (bool)GetValue(IsLeftForwardProperty); }
			set { SetValue(IsLeftForwardProperty, value); }
		}

		public bool IsPositiveReferencing
		{
			get { return (bool)GetValue(IsPositiveReferencingProperty); }
			set { SetValue(IsPositiveReferencingProperty, value); }
		}

		public bool IsLeftReferencing
		{
			get { return (bool)GetValue(IsLeftReferencingProperty); }
			set { SetValue(IsLeftReferencingProperty, value); }
		}

		public string ForwardText
		{
			get { return (string)GetValue(ForwardTextProperty); }
			set { SetValue(ForwardTextProperty, value); }
		}

		public string ReferenceText
		{
			get { return (string)GetValue(ReferenceTextProperty); }
			set { SetValue(ReferenceTextProperty, value); }
		}

		public string SWEndSwitchText
		{
			get { return (string)GetValue(SWEndSwitchTextProperty); }
			set { SetValue(SWEndSwitchTextProperty, value); }
		}

		public string HWEndSwitchText
		{
			get { return (string)GetValue(HWEndSwitchTextProperty); }
			set { SetValue(HWEndSwitchTextProperty, value); }
		}

		public string UsableText
		{
			get { return (string)GetValue(UsableTextProperty); }
			set { SetValue(UsableTextProperty, value); }
		}
		/// <summary>
		/// Written by CalculateValues and shown as magnitudes by UpdateControl. It is a plain
		/// property, so setting it from outside causes no redraw and is overwritten on the next
		/// update.
		/// </summary>
		public double PriorLength { get; set; }

		public double AfterLength { get; set; }

		public double NullPosition
		{
			get { return (double)GetValue(NullPositionProperty); }
			set
			{
				// This is enonugh, to prohibit a value update. It does no harm to the positioning
				if(value == this.NullPosition)
					return;
				SetValue(NullPositionProperty, value);
			}
		}

		public double ActualPosition
		{
			get { return (double)GetValue(ActualPositionProperty); }
			set
			{
				// This is enonugh, to prohibit a value update. It does no harm to the positioning
				if(value == this.ActualPosition)
					return;
				SetValue(ActualPositionProperty, value);
			}
		}

		public double SafetyLeft
		{
			get { return (double)GetValue(SafetyLeftProperty); }
			set
			{
				if(value == this.SafetyLeft)
					return;
				SetValue(SafetyLeftProperty, value);
			}
		}

		public double SafetyRight
		{
			get { return (double)GetValue(SafetyRightProperty); }
			set
			{
				if(value == this.SafetyRight)
					return;
				SetValue(SafetyRightProperty, value);
			}
		}

		public bool Show_NullPoint
		{
			get { return (bool)GetValue(Show_NullPointProperty); }
			set
			{
				if(value == this.Show_NullPoint)
					return;
				SetValue(Show_NullPointProperty, value);
			}
		}

		/// <summary>
		/// True only while CalculateValues writes clamped values back. The change callbacks check
		/// it and skip their redraw, since UpdateControl is already running.
		/// </summary>
		private bool InternalChange;
		/// <summary>
		/// Set before a redraw to make UpdateControl rewrite the null-point text box even while it
		/// has keyboard focus. UpdateControl clears it.
		/// </summary>
		private bool NullPointChanged;

		#endregion Fields & Properties

		public ILMUControlSide()
		{
			// Creates the named elements that UpdateControl and the change callbacks write to.
			// Default property values raise no change callbacks, so nothing is laid out until a
			// property changes or UpdateControl is called.
			this.InitializeComponent();
		}

		#region UserControl Methods
		/// <summary>
		/// Full redraw. It clamps and derives lengths, converts them to pixels, and then updates
		/// every label, width and visibility. It is called from most change callbacks and from the
		/// text box handlers after invalid input.
		/// </summary>
		public void UpdateControl()
		{
			// The order matters: RecalculatePosition divides by the usable span, which
			// CalculateValues has just made at least 10.
			CalculateValues();
			RecalculatePosition();
			// Only the left margin follows the null point; the bottom margin of 43 stays fixed.
			ILMUNullPosition.Margin = new Thickness(NullPosition_CurrentX, 0, 0, 43);
			// This path writes the text even while the box has focus, which discards rejected
			// input. The focus check further down only covers the unfocused case.
			if(NullPointChanged)
			{
				NullPositionText.Text = NullPosition.ToString("0.0", CultureInfo.InvariantCulture);
				NullPointChanged = false;
			}
			if(Show_ActualPosition)
			{
				// A gap of 1 pixel or less starts no new animation, so tiny position updates don't
				// restart the 20 ms margin animation. The top margin of 119 stays fixed.
				if(Math.Abs(ILMUSchlitten.Margin.Left - ActualPosition_CurrentX) > 1)
				{
					Duration duration = new Duration(new TimeSpan(0, 0, 0, 0, 20));
					ThicknessAnimation anim = new ThicknessAnimation(new Thickness(ActualPosition_CurrentX, 119, 0, 0), duration);
					ILMUSchlitten.BeginAnimation(Grid.MarginProperty, anim);
				}
			}
			// PriorLength and AfterLength are shown without sign, with one decimal and a dot
			// separator whatever the current culture.
			MinPositionText.Content = (Math.Abs(this.PriorLength).ToString("0.0", CultureInfo.InvariantCulture));
			MaxPositionText.Content = (Math.Abs(AfterLength).ToString("0.0", CultureInfo.InvariantCulture));
			RightSafetyText.Content = (this.SafetyRight.ToString("0.0", CultureInfo.InvariantCulture));
			LeftSafetyText.Content = (this.SafetyLeft.ToString("0.0", CultureInfo.InvariantCulture));
			// UsableText is used as a format string. With the default "Usable", which has no {0}
			// placeholder, the label shows only the word; the usable span appears only if the text
			// contains {0}.
			TotalLengthText.Content = String.Format(UsableText, (this.TotalDistance - this.SafetyLeft - this.SafetyRight).ToString("0.0", CultureInfo.InvariantCulture));
			// While the user is typing in the box, the typed text is left alone.
			if(!NullPositionText.IsKeyboardFocusWithin)
				NullPositionText.Text = NullPosition.ToString("0.0", CultureInfo.InvariantCulture);
			// When the axis runs forward from the left, the space right of the marker grows with
			// the fraction. Example in endswitch view with fraction 0.25: RightAxisText is 10 +
			// 340 × 0.25 = 95 wide, LeftAxisText is 10 + 255 = 265, and the right and left lines
			// are 84.5 and 253.5 wide.
			if(IsLeftForward)
			{
				if(Show_EndswitchView)
				{
					RightAxisText.Width = 10 + Fahrweg_NullPoint_Endswitch * NullPosition_Percentage;
					LeftAxisText.Width = 10 + Fahrweg_NullPoint_Endswitch * (1 - NullPosition_Percentage);
					// Math.Max keeps each line at least 1 pixel wide when the marker sits at an
					// end.
					RightInbetweenLine.Width = Math.Max(1, MaxWidthLines_Endswitch * NullPosition_Percentage);
					LeftInbetweenLine.Width = Math.Max(1, MaxWidthLines_Endswitch * (1 - NullPosition_Percentage));
				}
				else
				{
					RightAxisText.Width = 10 + Fahrweg_NullPoint_NoEndswitch * NullPosition_Percentage;
					LeftAxisText.Width = 10 + Fahrweg_NullPoint_NoEndswitch * (1 - NullPosition_Percentage);
					RightInbetweenLine.Width = Math.Max(1, Fahrweg_NullPoint_NoEndswitch * NullPosition_Percentage);
					LeftInbetweenLine.Width = Math.Max(1, Fahrweg_NullPoint_NoEndswitch * (1 - NullPosition_Percentage));
				}
				// A label is hidden when its side is shorter than 10 % of the axis, and everything
				// is hidden when Show_NullPoint is false.
				if(NullPosition_Percentage > 0.9 || !Show_NullPoint)
					LeftAxisText.Visibility = Visibility.Hidden;
				else
					LeftAxisText.Visibility = Visibility.Visible;
				if(NullPosition_Percentage < 0.1 || !Show_NullPoint)
					RightAxisText.Visibility = Visibility.Hidden;
				else
					RightAxisText.Visibility = Visibility.Visible;
				// The arrows are hidden only once their side drops below 5 %, which is a tighter
				// limit than for the labels.
				if(NullPosition_Percentage > 0.95 || !Show_NullPoint)
				{
					LeftInbetweenArrow.Visibility = Visibility.Hidden;
					LeftInbetweenArrow2.Visibility = Visibility.Hidden;
					LeftInbetweenArrow3.Visibility = Visibility.Hidden;
				}
				else
				{
					LeftInbetweenArrow.Visibility = Visibility.Visible;
					// The middle arrow is only ever made visible outside endswitch view. In
					// endswitch view it keeps the Hidden state set here or by
					// OnShow_EndswitchViewPropertyChanged.
					if(!Show_EndswitchView)
						LeftInbetweenArrow2.Visibility = Visibility.Visible;
					LeftInbetweenArrow3.Visibility = Visibility.Visible;
				}
				if(NullPosition_Percentage < 0.05 || !Show_NullPoint)
				{
					RightInbetweenArrow.Visibility = Visibility.Hidden;
					RightInbetweenArrow2.Visibility = Visibility.Hidden;
					RightInbetweenArrow3.Visibility = Visibility.Hidden;
				}
				else
				{
					RightInbetweenArrow.Visibility = Visibility.Visible;
					if(!Show_EndswitchView)
						RightInbetweenArrow2.Visibility = Visibility.Visible;
					RightInbetweenArrow3.Visibility = Visibility.Visible;
				}
				// Ends the redraw here; the else branch below is the mirror image.
				return;
			}
			else
			{
				// Mirrored layout: the left side now grows with the fraction, and the 10 % and 5 %
				// thresholds swap sides.
				if(Show_EndswitchView)
				{
					LeftAxisText.Width = 10 + Fahrweg_NullPoint_Endswitch * NullPosition_Percentage;
					RightAxisText.Width = 10 + Fahrweg_NullPoint_Endswitch * (1 - NullPosition_Percentage);
					LeftInbetweenLine.Width = Math.Max(1, MaxWidthLines_Endswitch * NullPosition_Percentage);
					RightInbetweenLine.Width = Math.Max(1, MaxWidthLines_Endswitch * (1 - NullPosition_Percentage));
				}
				else
				{
					LeftAxisText.Width = 10 + Fahrweg_NullPoint_NoEndswitch * NullPosition_Percentage;
					RightAxisText.Width = 10 + Fahrweg_NullPoint_NoEndswitch * (1 - NullPosition_Percentage);
					LeftInbetweenLine.Width = Math.Max(1, Fahrweg_NullPoint_NoEndswitch * NullPosition_Percentage);
					RightInbetweenLine.Width = Math.Max(1, Fahrweg_NullPoint_NoEndswitch * (1 - NullPosition_Percentage));
				}
				if(NullPosition_Percentage < 0.1 || !Show_NullPoint)
					LeftAxisText.Visibility = Visibility.Hidden;
				else
					LeftAxisText.Visibility = Visibility.Visible;
				if(NullPosition_Percentage > 0.9 || !Show_NullPoint)
					RightAxisText.Visibility = Visibility.Hidden;
				else
					RightAxisText.Visibility = Visibility.Visible;
				if(NullPosition_Percentage < 0.05 || !Show_NullPoint)
				{
					LeftInbetweenArrow.Visibility = Visibility.Hidden;
					LeftInbetweenArrow2.Visibility = Visibility.Hidden;
					LeftInbetweenArrow3.Visibility = Visibility.Hidden;
				}
				else
				{
					LeftInbetweenArrow.Visibility = Visibility.Visible;
					if(!Show_EndswitchView)
						LeftInbetweenArrow2.Visibility = Visibility.Visible;
					LeftInbetweenArrow3.Visibility = Visibility.Visible;
				}
				if(NullPosition_Percentage > 0.95 || !Show_NullPoint)
				{
					RightInbetweenArrow.Visibility = Visibility.Hidden;
					RightInbetweenArrow2.Visibility = Visibility.Hidden;
					RightInbetweenArrow3.Visibility = Visibility.Hidden;
				}
				else
				{
					RightInbetweenArrow.Visibility = Visibility.Visible;
					if(!Show_EndswitchView)
						RightInbetweenArrow2.Visibility = Visibility.Visible;
					RightInbetweenArrow3.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// Keeps the stored values consistent before drawing. It guarantees a usable span of at
		/// least 10, keeps NullPosition inside 0..span, and splits the span into the length before
		/// and after the null point.
		/// </summary>
		private void CalculateValues()
		{
			// The writes below go through dependency properties whose callbacks would otherwise
			// call UpdateControl again from inside UpdateControl.
			this.InternalChange = true;
			// Example: SafetyLeft 10, SafetyRight 10 and TotalDistance 15 raise TotalDistance to
			// 30, leaving a usable span of 10.
			if(this.TotalDistance < this.SafetyLeft + this.SafetyRight + 10)
				this.TotalDistance = this.SafetyLeft + this.SafetyRight + 10;
			// Out-of-range values are written back: -5 becomes 0, and 1200 becomes 980 when the
			// span is 980.
			if(NullPosition < 0)
				NullPosition = 0;
			else if(NullPosition > TotalDistance - SafetyLeft - SafetyRight)
				NullPosition = TotalDistance - SafetyLeft - SafetyRight;

			// Example: TotalDistance 1000, safeties 10 and 10, NullPosition 300. Going forward
			// from the left, PriorLength is 680 and AfterLength is 300; otherwise the two values
			// swap.
			if(IsLeftForward)
			{
				PriorLength = TotalDistance - SafetyLeft - SafetyRight - NullPosition;
				AfterLength = NullPosition;
			}
			else
			{
				AfterLength = TotalDistance - SafetyLeft - SafetyRight - NullPosition;
				PriorLength = NullPosition;
			}
			// If anything above throws, the flag stays true and later change callbacks skip their
			// redraws.
			this.InternalChange = false;
		}

		/// <summary>
		/// Converts the clamped values to fractions of the usable span and then to pixel margins.
		/// It must run after CalculateValues, which makes the divisor at least 10.
		/// </summary>
		private void RecalculatePosition()
		{
			// Example: NullPosition 245 over a span of 980 gives a fraction of 0.25.
			NullPosition_Percentage = Math.Min(1, Math.Max(0, NullPosition / (TotalDistance - SafetyLeft - SafetyRight)));
			ActualPosition_Percentage = Math.Min(1, Math.Max(0, ActualPosition / (TotalDistance - SafetyLeft - SafetyRight)));

			if(IsLeftForward)
			{
				// Forward from the left, the mapping is X = F − 2·F·fraction. A fraction of 0 puts
				// the marker at +F, 1 puts it at −F, and 0.25 with F = 340 gives 170.
				if(Show_EndswitchView)
					NullPosition_CurrentX = Math.Min(Fahrweg_NullPoint_Endswitch, Math.Max(-Fahrweg_NullPoint_Endswitch, -(NullPosition_Percentage * Fahrweg_NullPoint_Endswitch * 2) + Fahrweg_NullPoint_Endswitch));
				else
					NullPosition_CurrentX = Math.Min(Fahrweg_NullPoint_NoEndswitch, Math.Max(-Fahrweg_NullPoint_NoEndswitch, -(NullPosition_Percentage * Fahrweg_NullPoint_NoEndswitch * 2) + Fahrweg_NullPoint_NoEndswitch));
				// The carriage uses the same mapping, but always with the 300-pixel half range.
				ActualPosition_CurrentX = Math.Min(Fahrweg_Schlitten, Math.Max(-Fahrweg_Schlitten, -(ActualPosition_Percentage * Fahrweg_Schlitten * 2) + Fahrweg_Schlitten));
			}
			else
			{
				// Mirrored mapping X = 2·F·fraction − F: a fraction of 0.25 with F = 340 gives
				// −170.
				if(Show_EndswitchView)
					NullPosition_CurrentX = Math.Min(Fahrweg_NullPoint_Endswitch, Math.Max(-Fahrweg_NullPoint_Endswitch, (NullPosition_Percentage * Fahrweg_NullPoint_Endswitch * 2) - Fahrweg_NullPoint_Endswitch));
				else
					NullPosition_CurrentX = Math.Min(Fahrweg_NullPoint_NoEndswitch, Math.Max(-Fahrweg_NullPoint_NoEndswitch, (NullPosition_Percentage * Fahrweg_NullPoint_NoEndswitch * 2) - Fahrweg_NullPoint_NoEndswitch));
				ActualPosition_CurrentX = Math.Min(Fahrweg_Schlitten, Math.Max(-Fahrweg_Schlitten, (ActualPosition_Percentage * Fahrweg_Schlitten * 2) - Fahrweg_Schlitten));
			}
		}
		#endregion UserControl Methods

		#region EventHandling
		/// <summary>
		/// Moves the null point with the mouse. It shifts the pixel margin, converts it back to a
		/// fraction with the inverse of RecalculatePosition's mapping, and stores the result as
		/// NullPosition.
		/// </summary>
		private void MoveThumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			// When editing is off, drags are ignored and the marker stays where UpdateControl last
			// put it.
			if(!NullPointIsEditable)
				return;

			// The margin is clamped to the same ±F range that RecalculatePosition produces.
			if(Show_EndswitchView)
				NullPosition_CurrentX = Math.Min(Fahrweg_NullPoint_Endswitch, Math.Max(-Fahrweg_NullPoint_Endswitch, NullPosition_CurrentX + e.HorizontalChange));
			else
				NullPosition_CurrentX = Math.Min(Fahrweg_NullPoint_NoEndswitch, Math.Max(-Fahrweg_NullPoint_NoEndswitch, NullPosition_CurrentX + e.HorizontalChange));

			// The inverse of X = F − 2·F·fraction is fraction = (F − X) / (2·F). In the mirrored
			// case it is (X + F) / (2·F).
			if(IsLeftForward)
			{
				if(Show_EndswitchView)
					NullPosition_Percentage = Math.Min(1, Math.Max(0, (Fahrweg_NullPoint_Endswitch - NullPosition_CurrentX) / (Fahrweg_NullPoint_Endswitch * 2)));
				else
					NullPosition_Percentage = Math.Min(1, Math.Max(0, (Fahrweg_NullPoint_NoEndswitch - NullPosition_CurrentX) / (Fahrweg_NullPoint_NoEndswitch * 2)));
			}
			else
			{
				if(Show_EndswitchView)
					NullPosition_Percentage = Math.Min(1, Math.Max(0, (NullPosition_CurrentX + Fahrweg_NullPoint_Endswitch) / (Fahrweg_NullPoint_Endswitch * 2)));
				else
					NullPosition_Percentage = Math.Min(1, Math.Max(0, (NullPosition_CurrentX + Fahrweg_NullPoint_NoEndswitch) / (Fahrweg_NullPoint_NoEndswitch * 2)));
			}

			// Example: margin 170 dragged by +34 gives 204, a fraction of (340 − 204) / 680 = 0.2,
			// and with a span of 980 a NullPosition of 196. The change callback then redraws and
			// recomputes the margin from this value.
			this.NullPosition = NullPosition_Percentage * (TotalDistance - SafetyLeft - SafetyRight);
			// Going through the property raises OnPropertyUpdated, and UpdateControl no longer
			// animates the carriage.
			Show_ActualPosition = false;
		}

		/// <summary>
		/// Applies typed text as the new null point when Return is pressed. When editing is off, it
		/// swallows every key and restores the stored value.
		/// </summary>
		private void NullPositionText_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if(!NullPointIsEditable)
			{
				// Marking the preview event handled keeps the key from reaching the text box, and
				// NullPointChanged makes UpdateControl overwrite the text despite its focus.
				e.Handled = true;
				NullPointChanged = true;
				UpdateControl();
				return;
			}
			if(e.Key == System.Windows.Input.Key.Return)
			{
				try
				{
					// Commas are read as decimal points, so "12,5" becomes 12.5. Text with both
					// separators, such as "1,000.5", becomes "1.000.5" and fails to parse.
					double newNullpoint = Double.Parse(NullPositionText.Text.Replace(",", "."), CultureInfo.InvariantCulture);
					// Range checks happen later in CalculateValues: entering -5 stores -5, the
					// redraw clamps it to 0, and the box shows "0.0".
					this.NullPosition = newNullpoint;
					Show_ActualPosition = false;
				}
				catch(Exception)
				{
					// After a parse error the stored value is written back into the box.
					NullPointChanged = true;
					UpdateControl();
				}
			}
		}

		/// <summary>
		/// Applies the typed text when the box loses focus, using the same parsing and fallback as
		/// the Return key.
		/// </summary>
		private void NullPositionText_LostFocus(object sender, RoutedEventArgs e)
		{
			if(!NullPointIsEditable)
			{
				e.Handled = true;
				NullPointChanged = true;
				UpdateControl();
				return;
			}
			try
			{
				this.NullPosition = Double.Parse(NullPositionText.Text.Replace(",", "."), CultureInfo.InvariantCulture);
				Show_ActualPosition = false;
			}
			catch(Exception)
			{
				NullPointChanged = true;
				UpdateControl();
			}
		}

		/// <summary>
		/// Keeps the reference icon's side and the forward arrow's alignment in step with the
		/// direction, then redraws so that PriorLength, AfterLength and the mirrored layout follow.
		/// </summary>
		private static void OnIsLeftForwardChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ILMUControlSide ilmuCtrl = d as ILMUControlSide;
			if(ilmuCtrl != null)
			{
				// IsLeftReferencing is true exactly when IsPositiveReferencing equals
				// IsLeftForward: true and true, or false and false, give true; mixed values give
				// false.
				ilmuCtrl.IsLeftReferencing = ilmuCtrl.IsPositiveReferencing ^ !ilmuCtrl.IsLeftForward;
				if(ilmuCtrl.IsLeftForward)
					ilmuCtrl.ForwardDirection.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
				else
					ilmuCtrl.ForwardDirection.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
				ilmuCtrl.UpdateControl();
			}
		}
		private static void OnIsPositiveReferencingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ILMUControlSide ilmuCtrl = d as ILMUControlSide;
			if(ilmuCtrl != null)
			{
				ilmuCtrl.IsLeftReferencing = ilmuCtrl.IsPositiveReferencing ^ !ilmuCtrl.IsLeftForward;
				ilmuCtrl.UpdateControl();
			}
		}

		/// <summary>
		/// Redraws when NullPosition changes from outside or from the drag and text handlers.
		/// NullPointChanged makes the text box show the new value even while it has focus.
		/// </summary>
		private static void OnNullPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as ILMUControlSide;
			// Skipped while CalculateValues writes a clamped value, because UpdateControl is
			// already running.
			if(control.InternalChange == false)
			{
				// Invoke runs the redraw synchronously on the control's dispatcher thread before
				// the change completes.
				control.Dispatcher.Invoke(() =>
				{
					control.NullPointChanged = true;
					control.UpdateControl();
				});
			}
		}

		/// <summary>
		/// Shared callback for most layout-related properties. It redraws unless the change comes
		/// from CalculateValues.
		/// </summary>
		private static void OnPropertyUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as ILMUControlSide;
			if(control.InternalChange == false)
			{
				control.Dispatcher.Invoke(() =>
				{
					control.UpdateControl();
				});
			}
		}

		private static void OnNullPointIsEditablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as ILMUControlSide;
			if(control.InternalChange == false)
				control.Dispatcher.Invoke(() =>
			{
			});
		}

		/// <summary>
		/// Switches the fixed parts of the layout between the two views. The pixel ranges used by
		/// UpdateControl depend on Show_EndswitchView as well, and they are applied on the next
		/// redraw.
		/// </summary>
		private static void OnShow_EndswitchViewPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as ILMUControlSide;
			if(control.InternalChange == false)
				control.Dispatcher.Invoke(() =>
				{
					if(control.Show_EndswitchView)
					{
						control.PseudoSchlitten.Visibility = Visibility.Hidden;
						control.RightInbetweenArrow2.Visibility = Visibility.Hidden;
						control.LeftInbetweenArrow2.Visibility = Visibility.Hidden;
						// The overall width differs by 30 pixels between the two views.
						control.ILMU.Width = 492;
						// Setting this property goes through OnPropertyUpdated, which redraws when
						// its value actually changes.
						control.Show_HWEndSwitchLabel = true;
					}
					else
					{
						control.PseudoSchlitten.Visibility = Visibility.Visible;
						control.RightInbetweenArrow2.Visibility = Visibility.Visible;
						control.LeftInbetweenArrow2.Visibility = Visibility.Visible;
						control.ILMU.Width = 462;
						control.Show_HWEndSwitchLabel = false;
					}
				});
		}
		#endregion EventHandling

		/// <summary>
		/// Direction-Button-Left
		/// reversed IsPositiveReferencing-Bool-Switch (positive <=> negative referencing)
		/// </summary>
		private void ReferencingDirection_Click(object sender, RoutedEventArgs e)
		{
			// Toggling the property raises OnIsPositiveReferencingChanged, which recomputes
			// IsLeftReferencing and redraws.
			IsPositiveReferencing = !IsPositiveReferencing;
		}

		/// <summary>
		/// Direction-Button-Right
		/// reversed IsLeftForward-Bool-Switch (left-to-right <=> right-to-left)
		/// </summary>
		private void Direction_Click(object sender, RoutedEventArgs e)
		{
			// Toggling raises OnIsLeftForwardChanged, which mirrors the axis and swaps PriorLength
			// and AfterLength.
			IsLeftForward = !IsLeftForward;
		}
		/// <summary>
		/// Direction-Label-Left
		/// reversed IsPositiveReferencing-Bool-Switch (positive <=> negative referencing)
		/// </summary>
		private void ReferencingDirection_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Does the same toggle as ReferencingDirection_Click, for a mouse press on the label.
			IsPositiveReferencing = !IsPositiveReferencing;
		}

		/// <summary>
		/// Direction-Label-Right
		/// reversed IsLeftForward-Bool-Switch (left-to-right <=> right-to-left)
		/// </summary>
		private void Direction_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Does the same toggle as Direction_Click, for a mouse press on the label.
			IsLeftForward = !IsLeftForward;
		}
	}
}
