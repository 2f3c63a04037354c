using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Win32;

namespace EplotPlugin_Cad_ViewPlus.UI
{
    public class DrawingListBox : ListBox
    {
        private readonly ObservableCollection<string> files = new ObservableCollection<string>();

        public DrawingListBox()
        {
            ItemsSource = files;
            SelectionMode = SelectionMode.Extended;
        }

        public List<string> Files => files.ToList();

        public void AddFiles()
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "DWG 图纸 (*.dwg)|*.dwg", Multiselect = true };
            if (dialog.ShowDialog() == true)
            {
                foreach (string file in dialog.FileNames.Where(f => !files.Contains(f)))
                    files.Add(file);
            }
        }

        public void RemoveSelected()
        {
            foreach (string file in SelectedItems.Cast<string>().ToList())
                files.Remove(file);
        }

        public void MoveSelected(int step)
        {
            int from = SelectedIndex, to = from + step;
            if (from >= 0 && to >= 0 && to < files.Count)
            {
                files.Move(from, to);
                SelectedIndex = to;
            }
        }
    }
}
