/*
 * View model for a tabbed picking-list screen, built over the shared static collection
 * LantaVel.PickingListItems. RefreshCommand fetches fresh lists into that collection and then
 * calls Refresh. Refresh sends local notifications for alerts not yet notified and rebuilds the
 * grouped ItemsSource for the selected tab, applying the optional Filter and Search. It also
 * updates the shell badge. Changing TabSelected defers the switch to the main thread, clears
 * Filter and refreshes, while the three Tab flags stay mutually exclusive and mirror it. The
 * offline indicator colors arrive through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Syvatec.Forms.Services;
using Syvatec.Forms.Views;
using LantaVel.Forms.Models;
using LantaVel.Forms.Services;
using LantaVel.Forms.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LantaVel.Forms.ViewModels
{
	public class PickingListsViewModel : Syvatec.Forms.ViewModels.BaseViewModel
	{
		public PickingListsViewModel(Syvatec.Forms.ViewModels.IPageHasViewModel page) : base(page)
		{
			// Every Color published under the RefreshOfflineStatus name on the shared message hub
			// is handed to OfflineStatus, which derives the indicator's track and indeterminate
			// state from it.
			MessagingCenter.Subscribe<object, Color>(Syvatec.Forms.Services.SyvatecService.MessageHub, Enums.MessageHub_Name.RefreshOfflineStatus.ToString(), RefreshOfflineStatusSubscription);

			// The fields are set directly rather than through TabSelected and Tab1Selected, so
			// building the view model schedules no deferred tab switch or refresh. The list counts
			// as empty until the first Refresh.
			tabSelected = 0;
			tab1Selected = true;
			IsEmptyList = true;
		}
		
		void RefreshOfflineStatusSubscription(object sender, Xamarin.Forms.Color color)
        {
			OfflineStatus = color;  
		}

		/// <summary>
		/// Replaced as a whole on each Refresh and announced with OnPropertyChanged there, rather
		/// than edited item by item.
		/// </summary>
		public ObservableCollection<IGrouping<string, jsonPickinglistmaster>> ItemsSource { get; private set; }
		/// <summary>
		/// Asks the page whether its search box is hidden. Refresh raises the change for this value
		/// on every call.
		/// </summary>
		public bool SearchIsHidden => (Page != null && (Page as PickingListsPage).GetSearchBoxVisibility() == SearchBoxVisibility.Hidden);
		/// <summary>
		/// In tab 0 Filter is matched as a case-insensitive prefix of overline. In other tabs its
		/// index in PickingListStatus is compared with status. Search is matched as a substring of
		/// lower-cased item fields.
		/// </summary>
		public string Filter { get; set; } = string.Empty;
		public string Search { get; set; } = string.Empty;

		#region RefreshCommand

		bool _isRefreshing = false;
		public bool IsRefreshing
		{
			get { return _isRefreshing; }
			set 
			{
				_isRefreshing = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Each read returns a new Command. IsRefreshing is true for the whole awaited fetch, so a
		/// bound refresh indicator stays visible until the data is in.
		/// </summary>
		public ICommand RefreshCommand
		{
			get
			{
				return new Command
				(
					async () =>
					{
						IsRefreshing = true;
						await RefreshData();
						IsRefreshing = false;
					}
				);
			}
		}

		/// <summary>
		/// Any exception from the fetch is caught and discarded, so the command still resets
		/// IsRefreshing. Nothing changes when the callback receives null.
		/// </summary>
		async Task RefreshData()
		{
			try
			{
				await global::LantaVel.Forms.Services.SyvatecService.GetPickingLists(true, (lists) =>
				{
					if (lists != null)
					{
						// Before the collection is cleared, records which picking lists already
						// had their alert notified, keyed by pickinglist.
						var alertIds = LantaVel.PickingListItems.Where(i => i.alert != null && i.alert.notified == true).ToDictionary(i => i.pickinglist, i => 0);
						LantaVel.PickingListItems.Clear();
						// Lists flagged to_remove are dropped from the new data.
						LantaVel.PickingListItems.AddRange(lists.lists.Where(i => i.to_remove == false));
						// Carries the notified flag over to the freshly fetched alert objects, so
						// Refresh does not raise a second notification. For example, if list 42
						// was notified before the fetch, the new object for list 42 gets notified
						// set to true.
						foreach(var item in LantaVel.PickingListItems.Where(i => i.alert != null).ToList())
						{
							if (alertIds.ContainsKey(item.pickinglist))
								item.alert.notified = true;
						}
						
						// Clears the container's reference to the item sequence, which now feeds
						// PickingListItems, before the container is disposed.
						lists.lists = null;
						lists?.Dispose();

						Refresh(); 
					}
				});
			}
			catch { }
		}
		#endregion RefreshCommand

		/// <summary>
		/// A plain auto-property; Refresh raises its change notification itself after computing it.
		/// </summary>
		public bool IsEmptyList { get; set; }

		/// <summary>
		/// Picks one of four branches by whether Filter and Search are empty. The unfiltered branch
		/// builds several groups. The other three put every match under a single header group, so
		/// the list still shows a heading.
		/// </summary>
		public void Refresh()
		{
			// alert
			if (LantaVel.PickingListItems.Where(i => i.alert != null && i.alert.notified == false).Select(i => i.alert).ToList().Any())
			{
				// Each unnotified alert produces one local notification when a notification
				// manager is registered. The alert is marked notified either way, so it is never
				// sent again.
				foreach(var alert in LantaVel.PickingListItems.Where(i => i.alert != null && i.alert.notified == false).Select(i => i.alert).ToList())
                {
					var notif = DependencyService.Get<INotificationManager>();
					if (notif != null)
                    {
						var data = new NotificationData { Title = Syvatec.Forms.Resources.AppResources.Warning + " - " + AppInfo.Name, SubTitle = alert.message, Data = null };
						notif.SendNotification(data.Title, data.SubTitle);
                    }
					alert.notified = true;
				}
			}

            OnPropertyChanged(nameof(SearchIsHidden));

			if ((string.IsNullOrEmpty(Filter)) && (string.IsNullOrEmpty(Search)))
			{
				// Tab 0 groups by heading in priority order, tab 1 groups by the first letter of
				// customer (an empty group key for a list without one), and every other tab groups
				// by overline.
				var query = tabSelected switch
				{
					0 => LantaVel.PickingListItems
						.Where(item => item.tab == tabSelected)
						.OrderBy(item => item.priority)
						.ThenBy(item => item.date)
						.ThenBy(item => item.plcode)
						.GroupBy(item => item.heading),
					1 => LantaVel.PickingListItems
						.Where(item => item.tab == tabSelected)
						.OrderBy(item => item.customer)
						.ThenBy(item => item.heading)
						.ThenBy(item => item.plcode)
						.GroupBy(item => string.IsNullOrEmpty(item.customer) ? string.Empty : item.customer.Substring(0, 1)),
					_ => LantaVel.PickingListItems
						.Where(item => item.tab == tabSelected)
						.OrderBy(item => item.priority)
						.ThenByDescending(item => item.status)
						.ThenBy(item => item.date)
						.ThenBy(item => item.plcode)
						.GroupBy(item => item.overline),
				};
				// The LINQ query is lazy and only runs here, when it is copied into the new
				// collection.
				ItemsSource = new ObservableCollection<IGrouping<string, jsonPickinglistmaster>>(query);
			}
			else if ((!string.IsNullOrEmpty(Filter)) && (string.IsNullOrEmpty(Search)))
			{
				// Only tabs 1 and above use this status index. Tab 0 filters on the overline
				// prefix instead.
				var filter_status = jsonPickinglistmaster.PickingListStatus.IndexOf(Filter);
				var grouping = tabSelected switch
				{
					0 => LantaVel.PickingListItems
						.Where(item => (item.tab == tabSelected) && item.overline.StartsWith(Filter, StringComparison.InvariantCultureIgnoreCase))
						.OrderBy(item => item.priority)
						.ThenBy(item => item.date)
						.ThenBy(item => item.plcode),
					1 => LantaVel.PickingListItems
						.Where(item => (item.tab == tabSelected) && (item.status == filter_status))
						.OrderBy(item => item.customer)
						.ThenBy(item => item.heading)
						.ThenBy(item => item.plcode),
					_ => LantaVel.PickingListItems
						.Where(item => (item.tab == tabSelected) && (item.status == filter_status))
						.OrderBy(item => item.priority)
						.ThenByDescending(item => item.status)
						.ThenBy(item => item.date)
						.ThenBy(item => item.plcode),
				};
				// All matching items share one key. For example, Filter "ready" gives the
				// FilterBy_ text formatted with "READY".
				var query = grouping.GroupBy(item => string.Format(Syvatec.Forms.Resources.AppResources.FilterBy_, Filter.ToUpper()));
				// With no matches, a single group with the same header and no items is added, so
				// the header still appears above the empty list.
				if (!query.Any())
					query = query.Union(new Grouping<string, jsonPickinglistmaster>[] { new Grouping<string, jsonPickinglistmaster>(string.Format(Syvatec.Forms.Resources.AppResources.FilterBy_, Filter.ToUpper()), null) });
				ItemsSource = new ObservableCollection<IGrouping<string, jsonPickinglistmaster>>(query);
			}
			else if ((string.IsNullOrEmpty(Filter)) && (!string.IsNullOrEmpty(Search)))
			{
				// Tabs keep the same ordering as in the unfiltered branch. An item matches when
				// any of the eight text fields contains Search once lower-cased; null fields never
				// match.
				var grouping = tabSelected switch
				{
					0 => LantaVel.PickingListItems
						.Where(item => (item.tab == tabSelected)
							&& ((item.destinationstore?.ToLower().Contains(Search) ?? false)
								|| (item.dscity?.ToLower().Contains(Search) ?? false)
								|| (item.dscode?.ToLower().Contains(Search) ?? false)
								|| (item.ordercode?.ToLower().Contains(Search) ?? false)
								|| (item.plcode?.ToLower().Contains(Search) ?? false)
								|| (item.pldescription?.ToLower().Contains(Search) ?? false)
								|| (item.cname?.ToLower().Contains(Search) ?? false)
								|| (item.csurname?.ToLower().Contains(Search) ?? false)
							))
						.OrderBy(item => item.priority)
						.ThenBy(item => item.date)
						.ThenBy(item => item.plcode),
					1 => LantaVel.PickingListItems
						.Where(item => (item.tab == tabSelected)
							&& ((item.destinationstore?.ToLower().Contains(Search) ?? false)
								|| (item.dscity?.ToLower().Contains(Search) ?? false)
								|| (item.dscode?.ToLower().Contains(Search) ?? false)
								|| (item.ordercode?.ToLower().Contains(Search) ?? false)
								|| (item.plcode?.ToLower().Contains(Search) ?? false)
								|| (item.pldescription?.ToLower().Contains(Search) ?? false)
								|| (item.cname?.ToLower().Contains(Search) ?? false)
								|| (item.csurname?.ToLower().Contains(Search) ?? false)
							))
						.OrderBy(item => item.customer)
						.ThenBy(item => item.heading)
						.ThenBy(item => item.plcode),
					_ => LantaVel.PickingListItems
						.Where(item => (item.tab == tabSelected)
							&& ((item.destinationstore?.ToLower().Contains(Search) ?? false)
								|| (item.dscity?.ToLower().Contains(Search) ?? false)
								|| (item.dscode?.ToLower().Contains(Search) ?? false)
								|| (item.ordercode?.ToLower().Contains(Search) ?? false)
								|| (item.plcode?.ToLower().Contains(Search) ?? false)
								|| (item.pldescription?.ToLower().Contains(Search) ?? false)
								|| (item.cname?.ToLower().Contains(Search) ?? false)
								|| (item.csurname?.ToLower().Contains(Search) ?? false)
							))
						.OrderBy(item => item.priority)
						.ThenByDescending(item => item.status)
						.ThenBy(item => item.date)
						.ThenBy(item => item.plcode),
				};
				// The header inserts the Search text unchanged.
				var query = grouping.GroupBy(item => string.Format(Syvatec.Forms.Resources.AppResources.SearchFor_, Search));
				if (!query.Any())
					query = query.Union(new Grouping<string, jsonPickinglistmaster>[] { new Grouping<string, jsonPickinglistmaster>(string.Format(Syvatec.Forms.Resources.AppResources.SearchFor_, Search), null) });
				ItemsSource = new ObservableCollection<IGrouping<string, jsonPickinglistmaster>>(query);
			}
			else
			{
				// Combines the tab-specific Filter rule of the filter-only branch with the
				// eight-field Search test.
				var filter_status = jsonPickinglistmaster.PickingListStatus.IndexOf(Filter);
				var grouping = tabSelected switch
				{
					0 => LantaVel.PickingListItems
						.Where(item => (item.tab == tabSelected)
							&& (item.overline.StartsWith(Filter, StringComparison.InvariantCultureIgnoreCase))
							&& ((item.destinationstore?.ToLower().Contains(Search) ?? false)
								|| (item.dscity?.ToLower().Contains(Search) ?? false)
								|| (item.dscode?.ToLower().Contains(Search) ?? false)
								|| (item.ordercode?.ToLower().Contains(Search) ?? false)
								|| (item.plcode?.ToLower().Contains(Search) ?? false)
								|| (item.pldescription?.ToLower().Contains(Search) ?? false)
								|| (item.cname?.ToLower().Contains(Search) ?? false)
								|| (item.csurname?.ToLower().Contains(Search) ?? false)
							))
						.OrderBy(item => item.priority)
						.ThenBy(item => item.date)
						.ThenBy(item => item.plcode),
					1 => LantaVel.PickingListItems
						.Where(item => (item.tab == tabSelected)
							&& (item.status == filter_status)
							&& ((item.destinationstore?.ToLower().Contains(Search) ?? false)
								|| (item.dscity?.ToLower().Contains(Search) ?? false)
								|| (item.dscode?.ToLower().Contains(Search) ?? false)
								|| (item.ordercode?.ToLower().Contains(Search) ?? false)
								|| (item.plcode?.ToLower().Contains(Search) ?? false)
								|| (item.pldescription?.ToLower().Contains(Search) ?? false)
								|| (item.cname?.ToLower().Contains(Search) ?? false)
								|| (item.csurname?.ToLower().Contains(Search) ?? false)
							))
						.OrderBy(item => item.customer)
						.ThenBy(item => item.heading)
						.ThenBy(item => item.plcode),
					_ => LantaVel.PickingListItems
						.Where(item => (item.tab == tabSelected) 
							&& (item.status == filter_status) 
							&& ((item.destinationstore?.ToLower().Contains(Search) ?? false)
								|| (item.dscity?.ToLower().Contains(Search) ?? false)
								|| (item.dscode?.ToLower().Contains(Search) ?? false)
								|| (item.ordercode?.ToLower().Contains(Search) ?? false)
								|| (item.plcode?.ToLower().Contains(Search) ?? false)
								|| (item.pldescription?.ToLower().Contains(Search) ?? false)
								|| (item.cname?.ToLower().Contains(Search) ?? false)
								|| (item.csurname?.ToLower().Contains(Search) ?? false)
							))
						.OrderBy(item => item.priority)
						.ThenByDescending(item => item.status)
						.ThenBy(item => item.date)
						.ThenBy(item => item.plcode),
				};
				// The header is built from the SearchFor_In_ text with Search first and the
				// upper-cased Filter second.
				var query = grouping.GroupBy(item => string.Format(Syvatec.Forms.Resources.AppResources.SearchFor_In_, Search, Filter.ToUpper()));
				if (!query.Any())
					query = query.Union(new Grouping<string, jsonPickinglistmaster>[] { new Grouping<string, jsonPickinglistmaster>(string.Format(Syvatec.Forms.Resources.AppResources.SearchFor_In_, Search, Filter.ToUpper()), null) });
				ItemsSource = new ObservableCollection<IGrouping<string, jsonPickinglistmaster>>(query);
			}

			// Only the first group is counted. For example, in the unfiltered view the first group
			// having 3 items makes the list non-empty regardless of later groups.
			IsEmptyList = (ItemsSource?.FirstOrDefault()?.Count() ?? 0) == 0;
			// Puts the Badge text on shell tab index 1, using the Secondary and OnSecondary colors
			// from the application resources.
			ShellBadge.SetBadge(1, Badge, (Color)Syvatec.Forms.Syvatec.App.Resources["Secondary"], (Color)Syvatec.Forms.Syvatec.App.Resources["OnSecondary"]);

			OnPropertyChanged(nameof(IsEmptyList));
			OnPropertyChanged(nameof(ItemsSource));
			OnPropertyChanged(nameof(Badge));
		}

		/// <summary>
		/// Counts every tab 0 list in the shared collection, regardless of the selected tab, Filter
		/// or Search. For example, 5 lists give "5"; zero gives an empty string, so no number is
		/// shown.
		/// </summary>
		public string Badge
		{
			get
			{
				var new_pickinglists = LantaVel.PickingListItems
					.Where(i => i.tab == 0)
					.Count();
				if (new_pickinglists > 0)
					return new_pickinglists.ToString();
				return string.Empty;
			}
		}

		/// <summary>
		/// Tab 2 and any higher index share the default text.
		/// </summary>
		public string TabSelection_NoPickingList => tabSelected switch
		{
			0 => global::LantaVel.Forms.Resources.AppResources.NoPickingListToDo,
			1 => global::LantaVel.Forms.Resources.AppResources.NoPickingListWaitingForCustomer,
			_ => global::LantaVel.Forms.Resources.AppResources.NoPickingListWaitingFor,
		};
		/// <summary>
		/// Glyph strings are chosen per tab in the same way as the empty-list text.
		/// </summary>
		public string TabSelection_Image => tabSelected switch
		{
			0 => "\ue869",
			1 => "\ue536",
			_ => "\ue88b",
		};

		int tabSelected;
		/// <summary>
		/// The setter queues its work onto the main thread and returns at once, so the getter still
		/// returns the old index until that work runs. The Tab flag setters rely on this when they
		/// compare TabSelected with their own index.
		/// </summary>
		public int TabSelected
		{
			get => tabSelected;
			set
			{
				Task.Run(() =>
				{
					Syvatec.Forms.Syvatec.InvokeOnMainThread(async () =>
					{
						IsBusy = true;
						await Task.Delay(50);
						SetProperty(ref tabSelected, value, nameof(TabSelected));
						OnPropertyChanged(nameof(subtitle));
						OnPropertyChanged(nameof(TabSelection_NoPickingList));
						OnPropertyChanged(nameof(TabSelection_Image));
						// select tab 
						switch (tabSelected)
						{
							// The flag is set only when it is still false. Its setter then sees
							// tabSelected already equal to its index, so it clears the other flags
							// without assigning TabSelected again.
							case 0: { if (!Tab1Selected) Tab1Selected = true; break; }
							case 1: { if (!Tab2Selected) Tab2Selected = true; break; }
							case 2: { if (!Tab3Selected) Tab3Selected = true; break; }
						}
						// Switching tabs clears Filter but keeps Search.
						Filter = string.Empty;
						Refresh();
						IsBusy = false;
					});
				});
			}
		}

		bool tab1Selected;
		/// <summary>
		/// Refuses to become false while the other two flags are also false, and re-raises the
		/// change so a bound toggle snaps back. This keeps at least one flag true at all times.
		/// </summary>
		public bool Tab1Selected
		{
			get => tab1Selected;
			set
			{
				if ((value == false) && (Tab2Selected == false) && (Tab3Selected == false))
				{
					OnPropertyChanged(nameof(Tab1Selected));
					return;
				}
				SetProperty(ref tab1Selected, value, nameof(Tab1Selected));
				if (tab1Selected)
				{
					if (TabSelected != 0)
						TabSelected = 0;
					// These setters pass their guard because this flag is already true.
					Tab2Selected = false;
					Tab3Selected = false;
				}
			}
		}

		bool tab2Selected;
		/// <summary>
		/// Same pattern as Tab1Selected, mapping this flag to tab index 1.
		/// </summary>
		public bool Tab2Selected
		{
			get => tab2Selected;
			set
			{
				if ((value == false) && (Tab1Selected == false) && (Tab3Selected == false))
				{
					OnPropertyChanged(nameof(Tab2Selected));
					return;
				}
				SetProperty(ref tab2Selected, value, nameof(Tab2Selected));
				if (tab2Selected)
				{
					if (TabSelected != 1)
						TabSelected = 1;
					Tab1Selected = false;
					Tab3Selected = false;
				}
			}
		}

		bool tab3Selected;
		/// <summary>
		/// Same pattern as Tab1Selected, mapping this flag to tab index 2.
		/// </summary>
		public bool Tab3Selected
		{
			get => tab3Selected;
			set
			{
				if ((value == false) && (Tab1Selected == false) && (Tab2Selected == false))
				{
					OnPropertyChanged(nameof(Tab3Selected));
					return;
				}
				SetProperty(ref tab3Selected, value, nameof(Tab3Selected));
				if (tab3Selected)
				{
					if (TabSelected != 2)
						TabSelected = 2;
					Tab1Selected = false;
					Tab2Selected = false;
				}
			}
		}

		/// <summary>
		/// The TabSelected setter raises the change for this value after storing the new index.
		/// </summary>
		public string subtitle => tabSelected switch
		{
			0 => global::LantaVel.Forms.Resources.AppResources.ToDo.ToUpper(),
			1 => global::LantaVel.Forms.Resources.AppResources.WaitingForCustomer.ToUpper(),
			_ => global::LantaVel.Forms.Resources.AppResources.WaitingFor.ToUpper(),
		};

		Color offlineStatus;
		/// <summary>
		/// Orange makes the indicator indeterminate over a transparent track. Any other color stops
		/// the animation and uses that color for the track.
		/// </summary>
		public Color OfflineStatus
		{
			get { return offlineStatus; }
			set
            {
				SetProperty(ref offlineStatus, value, nameof(OfflineStatus) );
				if (value == Color.Orange)
				{
					OfflineStatusTrack = Color.Transparent;
					OfflineStatusIsIndeterminate = true;
				}
				else
				{
					OfflineStatusIsIndeterminate = false;
					OfflineStatusTrack = value;
				}
			}
		}

		bool offlineStatusIsIndeterminate;
		/// <summary>
		/// Set only by OfflineStatus.
		/// </summary>
		public bool OfflineStatusIsIndeterminate
		{
			get => offlineStatusIsIndeterminate;
			set => SetProperty(ref offlineStatusIsIndeterminate , value, nameof(OfflineStatusIsIndeterminate));
		}

		Color offlineStatusTrack;
		/// <summary>
		/// Set only by OfflineStatus: transparent while orange, otherwise the status color itself.
		/// </summary>
		public Color OfflineStatusTrack
		{
			get => offlineStatusTrack;
			set => SetProperty(ref offlineStatusTrack, value, nameof(OfflineStatusTrack));
		}


	}
}
