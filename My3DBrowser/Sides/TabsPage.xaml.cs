/*
 * Left cube face holding the tabs view; once a rotation finishes on the left face, it plays its
 * startup visual state.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using My3DBrowser.ViewModels;
using System.Windows.Media.Animation;
using My3DBrowser.CubeLogic;
using My3DBrowser.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace My3DBrowser.Sides
{
	public partial class TabsPage : UserControl
	{
		private MainPageViewModel VM
		{
			get
			{
				return DataContext as MainPageViewModel;
			}
		}

		public TabsPage()
		{
			InitializeComponent();

			// Every rotation ending on the left face replays the transition.
			Messenger.Default.Register<CubeFaceAnimationCompletedMessage>(this, (msg) =>
			{
				if( msg.NewFace == CubeFace.Left)
				{
					VisualStateManager.GoToState(this, Startup_Visible.Name, true);
				}
			});
		}

		private void DontPutAnythingAfterThis_Loaded(object sender, RoutedEventArgs e)
		{

		}

		
	}
}
