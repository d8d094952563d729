/*
 * Part of the partial PickingListPage class: one event handler that clears the view model's
 * CloseGift flag.
 */
using System;

using Syvatec.Forms.ViewModels;
using Syvatec.Forms.Services;
using LantaVel.Forms.ViewModels;

namespace LantaVel.Forms.Views
{
	public partial class PickingListPage : Xamarin.Forms.ContentPage, ICanCancelClosePage, IPageHasViewModel, IFABPage
	{

		private sealed partial class cm
		{
			internal object[] parentValues;
			internal PickingListPage root;
		}

		/// <summary>
		/// The handler ignores its sender and event arguments and works only on ViewModel.
		/// </summary>
		private void NichtMehrVerschenken(object s, EventArgs e)
		{
			ViewModel.CloseGift = false;
		}
	}
}
