/*
 * Serves the control panel face of the cube, driven by cube rotation messages and gestures. When a
 * rotation finishes on the right face, it plays the startup visual state and makes a hidden
 * rectangle catch gestures. Tapping or holding that rectangle asks the user to confirm, then
 * broadcasts an activation message on OK. Toggle switches for joystick, edge grab and flick send a
 * tutorial start message while the view model reports that tutorial unfinished.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using My3DBrowser.ViewModels;
using My3DBrowser.Messages;
using GalaSoft.MvvmLight.Messaging;
using My3DBrowser.CubeLogic;
using Common;

namespace My3DBrowser.Sides
{
	public partial class ControlPanelPage : UserControl
	{
		/// <summary>
		/// Created once for SecretCatchRectangle and kept, so later calls reuse the same listener.
		/// </summary>
		private GestureListener _secretGestureListener;

		public ControlPanelPage()
		{
			InitializeComponent();

			Messenger.Default.Register<CubeFaceAnimationCompletedMessage>(this, (msg) =>
			{
				if (msg.NewFace == CubeFace.Right)
				{
					VisualStateManager.GoToState(this, Startup_Visible.Name, true);

					// The rectangle takes touches only while the right face shows; every other
					// face turns it off, so gestures cannot activate the surprise elsewhere.
					SecretCatchRectangle.IsHitTestVisible = true;
				}
				else
				{
					SecretCatchRectangle.IsHitTestVisible = false;
				}
			});

			InitializeSPPActivator();
		}

		private void SecretPasswordEnterClick(object sender, RoutedEventArgs e)
		{
		}

		#region SPPActivator
		/// <summary>
		/// The listener is reused, but handlers are added on every call, so a second call would
		/// make each gesture fire ActivateSPP twice.
		/// </summary>
		void InitializeSPPActivator()
		{
			if (_secretGestureListener == null)
			{
				_secretGestureListener = GestureService.GetGestureListener(SecretCatchRectangle);
			}

			_secretGestureListener.Hold += new EventHandler<GestureEventArgs>(SecretGestureListenerHoldForSPP);
			_secretGestureListener.Tap += new EventHandler<GestureEventArgs>(SecretGestureListenerTapForSPP);
		}

		void SecretGestureListenerTapForSPP(object sender, GestureEventArgs e)
		{
			ActivateSPP();
		}

		void SecretGestureListenerHoldForSPP(object sender, GestureEventArgs e)
		{
			ActivateSPP();
		}

		void ActivateSPP()
		{
			// Blocks until the user chooses OK or Cancel; both tap and hold lead here.
			var retVal = MessageBox.Show(
				"You've just found a surprise. Tap OK if you would like to see it, then be sure to tilt your phone around a little.\n\n" +
				"Once you've had enough, you can close your surprise with the back button on your phone.\n\n" +
				"If for some reason you would NOT like to check out the surprise, just tap Cancel.\n\n" +
				"You can always return here and do what you just did to receive it again.\n\n" +
				"Who knows, there might be other surprises in store for you later.",
				"Congratulations",
				MessageBoxButton.OKCancel);

			if (retVal == MessageBoxResult.OK)
			{
				Messenger.Default.Send<ActivateSPPMessage>(new ActivateSPPMessage());
			}

			// Logs the choice as "yes" or "no".
			FlurryHelper.BehaviorEvent(BehavioralEventTypes.TiltEasterEggActivated, "Activated", retVal == MessageBoxResult.OK ? "yes" : "no");

			// On Cancel the timed event ends here; on OK it stays open.
			if( retVal != MessageBoxResult.OK)
			{
				FlurryHelper.BehaviorEventEnd(BehavioralEventTypes.TiltEasterEggActivated);
			}
		}
		#endregion

		/// <summary>
		/// Null when DataContext is not a MainPageViewModel, and the switch handlers use it
		/// unchecked.
		/// </summary>
		private MainPageViewModel VM
		{
			get
			{
				return DataContext as MainPageViewModel;
			}
		}

		private void JoystickSwitchChecked(object sender, RoutedEventArgs e)
		{
			// Once the tutorial is finished, turning the switch on only changes the setting and
			// starts no tutorial.
			if (VM.IsJoystickTutorialFinished == false)
			{
				if (JoystickSwitch.IsChecked.Value)
				{
					Messenger.Default.Send<TutorialStartMessage>(new TutorialStartMessage()
					{
						TutorialToStart = TutorialType.Joystick
					});
				}
			}
		}

		private void JoystickSwitchUnchecked(object sender, RoutedEventArgs e)
		{

		}

		private void EdgeGrabSwitchChecked(object sender, RoutedEventArgs e)
		{
			if (VM.IsEdgeGrabTutorialFinished == false)
			{
				if (EdgeGrabSwitch.IsChecked.Value)
				{
					Messenger.Default.Send<TutorialStartMessage>(new TutorialStartMessage()
					{
						TutorialToStart = TutorialType.EdgeGrab
					});
				}
			}
		}

		private void FlickDetectionSwitchChecked(object sender, RoutedEventArgs e)
		{
			if (VM.IsFlickTutorialFinished == false)
			{
				if (FlickDetectionSwitch.IsChecked.Value)
				{
					Messenger.Default.Send<TutorialStartMessage>(new TutorialStartMessage()
					{
						TutorialToStart = TutorialType.DeviceFlick
					});
				}
			}
		}
	}
}
