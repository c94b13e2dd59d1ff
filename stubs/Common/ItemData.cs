// Stand-in for the UI controls library's data types: menu item data kept as an XML node.
using System.Collections;
using System.ComponentModel;
using Hik.Xml;

namespace VMControls.WPF.DataForUI
{
    public class ItemData : BaseNode, INotifyPropertyChanged
    {
        public string name;
        public IList items;
        public bool isEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public virtual IList Items
        {
            get { return items; }
        }

        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class GroupItemInfo : BaseNode
    {
    }
}
