/*
 * Code-behind for a user control holding the address box and the favourites list, plus a second
 * panel for adding or editing one favourite. IsAddFavouritesPanelVisible switches between the list
 * and that panel through visual states, and several handlers check it before acting. Page-load and
 * cube messages from the messenger set the loading and startup visual states, while user actions
 * send navigation, abort and refresh messages and pass favourite changes to the MainPageViewModel
 * found in DataContext. _editedFav decides whether Save updates an existing entry or adds a new
 * one.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using SuperBrowser.UI.TipsPage;
using System.Windows.Controls;
using My3DBrowser.ViewModels;
using Microsoft.Expression.Interactivity.Layout;
using System;
using Common;
using GalaSoft.MvvmLight.Messaging;
using My3DBrowser.Core;
using My3DBrowser.Messages;
using System.Linq;
using SuperBrowser.Data.Entities;
using System.Windows.Input;

namespace My3DBrowser.Sides
{
    public partial class FavouritesPage : UserControl
    {
        private bool isAddFavouritesPanelVisible;
        /// <summary>
        /// The setter runs the state transition on every assignment, even when the value is
        /// unchanged; true shows the add/edit panel, false the list.
        /// </summary>
        public bool IsAddFavouritesPanelVisible
        {
            get
            {
                return isAddFavouritesPanelVisible;
            }
            set
            {
                isAddFavouritesPanelVisible = value;
                if (value)
                {
                    VisualStateManager.GoToState(this,PanelState_Add.Name,true);
                }
                else
                {
                    VisualStateManager.GoToState(this, PanelState_List.Name, true);
                }
            }

            
        }

        // Constructor
        public FavouritesPage()
        {
            InitializeComponent();
            AddressTextBox.IsEnabled = true;

         

            SubscribeToMessages();

            Loaded += OnLoaded;
        }

        private FluidMoveBehavior favFluidMoveBehavior;
        private VirtualizingStackPanel favStackPanel;
        private bool favFMBIsAttached = false;

        /// <summary>
        /// Runs once the visual tree is built, when favoritesList and its items panel can be
        /// searched.
        /// </summary>
        private void OnLoaded(object s, RoutedEventArgs routedEventArgs)
        {
            // When the list starts scrolling (NewValue true) the fluid move behavior is detached;
            // the menu, context menu and add handlers attach it again.
            favoritesList.ScrollingStateChanged += (sender, args) =>
            {
                if (args.NewValue)
                {
                    DetachFavBehavior();
                }
            };

            // Null if the list has no VirtualizingStackPanel descendant at this point.
            favStackPanel = favoritesList.FindFirstDescendant(el => el is VirtualizingStackPanel) as VirtualizingStackPanel;
            CreateFavFluidMoveBehavior();
        }

        private void SubscribeToMessages()
        {
     

            // Each load message is ignored while the add/edit panel is shown. Start moves to
            // Loading; completed, stopped and cancelled all return to Loaded.
            Messenger.Default.Register<PageLoadStartingMessage>(this, message => 
            {
                if (!IsAddFavouritesPanelVisible)
                {
                    VisualStateManager.GoToState(this, BrowserStates_Loading.Name, true);
                }
            });

            Messenger.Default.Register<PageLoadCompletedMessage>(this, message =>
            {
                if (!IsAddFavouritesPanelVisible)
                {
                    VisualStateManager.GoToState(this, BrowserStates_Loaded.Name, true);
                }
            });

            Messenger.Default.Register<PageLoadStoppedMessage>(this, message =>
                                                                         {
                                                                             if (!IsAddFavouritesPanelVisible)
                                                                             {
                                                                                 VisualStateManager.GoToState(this, BrowserStates_Loaded.Name, true);
                                                                             }
                                                                         });

            Messenger.Default.Register<PageLoadCancelledMessage>(this, message =>
            {
                if (!IsAddFavouritesPanelVisible)
                {
                    VisualStateManager.GoToState(this, BrowserStates_Loaded.Name, true);
                }
            });

            // Startup_Visible is entered only when the cube finishes turning to its top face;
            // other faces leave the state as it is.
            Messenger.Default.Register<CubeFaceAnimationCompletedMessage>(this, msg => 
            {                          
                if(msg.NewFace == CubeLogic.CubeFace.Top)
                {
                    VisualStateManager.GoToState(this,Startup_Visible.Name,true);
                }                          
            });
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
              AddressTextBox.SelectAll();
        }

        /// <summary>
        /// Enter navigates only from the list view; while the add/edit panel is open the key is
        /// ignored.
        /// </summary>
        private void AddressTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && !IsAddFavouritesPanelVisible)
            {
                HandleUrlEnter();           
            }
        }

        private void HandleUrlEnter()
        {
            string url = AddressTextBox.Text;

            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute) && url.Contains("."))
                url = "http://" + url;

            // Moves focus off the address box before the navigation request is sent.
            focusHack.Focus();

            // Navigates in the current tab and records the visit in history.
            Messenger.Default.Send(new NavigationRequestedByUserMessage()
            {
                Url = url,
                AddToHistory = true,
                NewTab = false,
                IsNewTabBG = false
            });
        }

        /// <summary>
        /// The menu item's Tag picks the action and its CommandParameter carries the
        /// FavoritesEntry; unknown tags do nothing. Returns early when the sender is not a MenuItem
        /// or DataContext is not a MainPageViewModel.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            AttachFavBehavior();
            MenuItem menuItem = sender as MenuItem;
            MainPageViewModel mainPageViewModel = DataContext as MainPageViewModel;
            if (menuItem == null || mainPageViewModel == null) return;

            switch(menuItem.Tag.ToString())
            {
                case "OPENINNEWTAB":
                    mainPageViewModel.OpenFavInNewTab(menuItem.CommandParameter as FavoritesEntry, true);
                    break;

                case "EDIT":
                    // Remembering the entry puts SaveButton_Click into update mode until a save
                    // succeeds or the user cancels; a parameter that is not a FavoritesEntry ends
                    // here without opening the panel.
                    _editedFav = menuItem.CommandParameter as FavoritesEntry;

                    if (_editedFav == null) return;

                    AttachFavBehavior();

                    SiteNameTextBox.Text = _editedFav.Name;
                    SiteUrlTextBox.Text = _editedFav.Target;

                    IsAddFavouritesPanelVisible = true;
                    break;

                case "DELETE":
                    mainPageViewModel.DeleteSelectedFavourite(menuItem.CommandParameter as FavoritesEntry);
                    break;

            }
        }

        private void CreateFavFluidMoveBehavior()
        {
        }

        private void AttachFavBehavior()
        {
        }

        private void DetachFavBehavior()
        {
        }

        private void AbortImage_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            Messenger.Default.Send(new AbortRequestedMessage());
        }

        private void ReloadImage_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            Messenger.Default.Send(new RefreshRequestedMessage());
        }

        FavoritesEntry _editedFav;

        /// <summary>
        /// With _editedFav set the entry is updated, otherwise a new one is added; both fields are
        /// trimmed first. On a false result the panel stays open with the typed text so it can be
        /// corrected; on success edit mode ends, the fields are cleared and the list returns.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            MainPageViewModel mainPageViewModel = DataContext as MainPageViewModel;
            if (mainPageViewModel == null) return;

            bool saved;

            if (_editedFav != null)
            {
                saved = mainPageViewModel.UpdateFavouriteEntry(_editedFav, SiteNameTextBox.Text.Trim(), SiteUrlTextBox.Text.Trim());
            }
            else
            {
                saved = mainPageViewModel.AddToFavourites(SiteNameTextBox.Text.Trim(), SiteUrlTextBox.Text.Trim());
            }

            if (saved)
            {
                _editedFav = null;
                SiteNameTextBox.Text = "";
                SiteUrlTextBox.Text = "";
                IsAddFavouritesPanelVisible = false;
            }

        }

        /// <summary>
        /// Leaves edit mode and discards the typed text without saving.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _editedFav = null;
            SiteNameTextBox.Text = "";
            SiteUrlTextBox.Text = "";
            IsAddFavouritesPanelVisible = false;
        }

        /// <summary>
        /// Prefills the panel with the current page's title and URL for a new favourite; without an
        /// open page it shows a message box and stops. _editedFav is cleared so Save adds rather
        /// than updates.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (BrowserController.Default.CurrentUri == null)
            {
                MessageBox.Show("您必须首先有一个页面打开。", "无法加入收藏", MessageBoxButton.OK);
                return;
            }

            AttachFavBehavior();
            _editedFav = null;
            SiteNameTextBox.Text = BrowserController.Default.PageTitle;
            SiteUrlTextBox.Text = BrowserController.Default.CurrentUri.OriginalString;

            IsAddFavouritesPanelVisible = true;
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            AttachFavBehavior();
        }

        /// <summary>
        /// Selects the first pivot item before focusing the address box.
        /// </summary>
        public void FocusTextBox()
        {
            topPivot.SelectedIndex = 0;
            AddressTextBox.Focus();
        }
    }
}
