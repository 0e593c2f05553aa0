// Stand-in for the maker's helper library (ValdeLia.Utility.SoftUtility): the product's licence
// state and names, and the property-change base class of its settings models.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ValdeLia.Utility.SoftUtility
{
    public class SoftInfo
    {
        /// <summary>The licence state: false until a paid licence is confirmed; nothing here sets it.</summary>
        public bool AllPermissions { get; set; }

        /// <summary>The product's ASCII name, used for its temp folders.</summary>
        public string SoftEngName { get; } = "PDFConvert";
    }

    public static class SoftUtility
    {
        public static SoftInfo SoftInfo { get; } = new SoftInfo();
    }

    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
