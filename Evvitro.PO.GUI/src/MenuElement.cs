/*
 * Holds one menu entry's code, name, number, apply flag and tree items.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Evvitro.PO.GUI
{
    public class MenuElement
    {
        public MenuElement()
        {

        }
        public string Code { get; set; }
        public bool IsApply { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The constructor leaves this null until it is assigned.
        /// </summary>
        public List<TreeViewItem> Items { get; set; }
    }
}
