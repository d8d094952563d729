using System;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Syvatec;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Syvatec.Forms;
using Syvatec.Forms.Services;
using Syvatec.Forms.ViewModels;
using LantaVel.Forms.Models;

namespace LantaVel.Forms.Views
	{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GlobalPickingListPage : ContentPage, Syvatec.Forms.ViewModels.IPageHasViewModel
		{
		MasterRecordItems collitem { get; set; }
		MasterRecordItems customeritem { get; set; }
		public bool CheckIfFormIsFilled { get; set; }
		string QueryString { get; set; }
		PickingRecord newentity { get; set; }
		bool IsEntryPopulated { get; set; }
		bool IsPanelOpen { get; set; }
		SortOptions Sorting { get; set; }
		FilterOptions Filtering { get; set; }
		double currentListheight { get; set; }
		public bool unauthorized { get; set; }
		public double listitem_height { get; set; }
		public event EventHandler QueryRequested;
		IAssetService AssetService { get; set; }

		public void RemoveFromSearchByRecordId(long detailId)
			{
			// With no ItemsSource yet there is nothing to remove, so the call does nothing.
			if (null != listView.ItemsSource)
				{
				foreach (PickingListModel line in listView.ItemsSource)
					{
					if (detailId == line.DetailId)
						{
						// Removing inside the foreach is only workable because of the break below:
						// the enumerator is not advanced again after the collection changes. Only
						// the first row with a matching DetailId is removed.
						listView.BeginRefresh();
						(listView.ItemsSource as System.Collections.IList).Remove(line);
						listView.EndRefresh();
						break;
						}
					}
				}
			}

		void RefreshView()
			{
			// The setting's placeholders are filled in this order: work area, user code, filter,
			// sorting.
			QueryString = string.Format(t5.Properties.Settings.Default.Query, UserSettings.WorkAreaId, CurrentUser.user_code, t5.Properties.Settings.Default.Filter, t5.Properties.Settings.Default.Sorting);
			System.Diagnostics.Debug.WriteLine(QueryString);
			// Listeners build the list from QueryString, so it must be set before the event is
			// raised.
			QueryRequested?.Invoke(this, new EventArgs());
			}

		protected override bool OnBackButtonPressed()
			{
			// Returning true consumes the hardware back button, so this page is never popped by
			// it.
			return true;
			}

		async public void RefreshFromSearch(HomePage homePage)
			{
			//Message the user if they search and the app doesn't have a GPS location and has not provided this permission
			if (Filtering == FilterOptions.AverageCheckedOut || Filtering == FilterOptions.NearMe ||	Sorting == SortOptions.Distance)
				{
				if (await PermissionsService.CheckWhenInUseAsync())
					{
					QueryString = String.Format(Syvatec.Forms.Helpers.Settings.PickGlobalQuery, CurrentLocation.Longitude, CurrentLocation.Latitude, UserSettings.WorkAreaId);
					}
				else
					{
					//Message the user and change search to not include GPS
					await homePage.DisplayAlert(Syvatec.Forms.Helpers.Settings.LocationServicesNotPermitted, Syvatec.Forms.Helpers.Settings.LocationServicesNotPermittedMessage, Syvatec.Forms.Helpers.Settings.Ok);
					// When location permission is refused, the filter and sort fall back to
					// options that need no GPS position, and so does the query.
					Filtering = FilterOptions.Nothing;
					Sorting = SortOptions.Updated;
					QueryString = string.Format(Syvatec.Forms.Helpers.Settings.PickGlobalQuery, null, null, UserSettings.WorkAreaId);
					}
				}
			else
				{
				// String.Format writes null arguments as empty text, so the longitude and latitude
				// slots are left blank and only the work area is filled.
				QueryString = string.Format(Syvatec.Forms.Helpers.Settings.PickGlobalQuery, null, null, UserSettings.WorkAreaId);
				}
			// Listeners build the list from QueryString, as after RefreshView.
			QueryRequested?.Invoke(this, new EventArgs());
			}

		/*****
		*   Detail: CheckAuthorization - Routine checks to see if the user has the perms to use page
		*			If not a message is sent to the user
		 *****/
		void CheckAuthorization()
			{
			/*******
			*	If the user does not have the permissions then go no further
			*	Display message
			 *******/
			if (unauthorized == true)
				{
				App.Current.MainPage.DisplayAlert("Authorization", "Unauthorized. Please contact your administrator to have read he permission added to your account.", "Ok");
				}
			}

		protected override void OnAppearing()
			{
			base.OnAppearing();

			// The alert is only shown; the refresh below still runs for an unauthorized user.
			CheckAuthorization();

			RefreshView();

			// This is sent after RefreshView, so subscribers see the new query already requested.
			MessagingCenter.Send<GlobalPickingListPage>(this, "Updated");
			}
		}
	}
