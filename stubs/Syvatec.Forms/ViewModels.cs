// Stand-in for the vendor's Syvatec.Forms view-model base and page contracts.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Syvatec.Forms.Services;
using Xamarin.Forms;

namespace Syvatec.Forms.ViewModels
{
    public interface IPageHasViewModel
    {
        Task OnAppeared();
        void StartUpdating();
        void EndUpdating();
    }

    public interface IFABPage { void ShowFAB(bool visible, bool internal_set = true); }

    public class BaseViewModel : INotifyPropertyChanged
    {
        bool isBusy, isVisible = true;
        string title;

        public BaseViewModel() { }
        public BaseViewModel(IPageHasViewModel page) => Page = page as Page;

        public event PropertyChangedEventHandler PropertyChanged;

        public Page Page { get; }
        public string Title { get => title; set => SetProperty(ref title, value); }
        public bool IsBusy { get => isBusy; set => SetProperty(ref isBusy, value); }
        public bool IsVisible { get => isVisible; set => SetProperty(ref isVisible, value); }
        public double MaxWidth => 344;
        public double MaxImageWidth => 360;
        public Thickness iOS_SafeAreaInset => new Thickness(0);
        public Thickness LayoutMargin => new Thickness(0);
        public bool BarcodeReaderAvailable => DependencyService.Get<IBarcodeReaderService>() != null;

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
