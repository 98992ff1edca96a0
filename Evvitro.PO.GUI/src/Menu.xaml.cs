/*
 * Builds a navigation window whose groups and entries depend on the user's permissions in
 * Backend.Context.Permissions. The constructor fills listMenu with five fixed groups and tests
 * each group's permissions. Each group that passes gets the next free slot number and its own list
 * of tree items. addItemsToMenu then moves each group into the matching slot controls menu1 to
 * menu5 and panelMenu1 to panelMenu5. The Name given to each tree item is the key that
 * TreeViewItem_MouseLeftButtonUp lowercases and matches to open a target window, after which this
 * window closes.
 */
using FontAwesome5;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Evvitro.PO.Backend;
using static Evvitro.PO.Backend.Constants.Web;
using RALVEVEL.Common.Windows;

namespace Evvitro.PO.GUI
{
  /// <summary>
  /// Lógica de interacción para Menu.xaml
  /// </summary>
  public partial class Menu : Window
  {
    /// <summary>
    /// Backing field for parent; it stays null until the first read of parent fills it.
    /// </summary>
    Window _parent;
    private Window parent
    {
      // Resolved on first read, because only the window hosting this element can supply it; the
      // value is then cached and reused as the owner of the exit dialog.
      get
      {
        if (_parent == null)
          _parent = Window.GetWindow(this);
        return _parent;
      }
      set { _parent = value; }
    }

    /// <summary>
    /// Holds the five groups in declaration order. Number 0 means the group has no slot yet, and
    /// IsApply false means it is hidden; loadMenu replaces the whole list.
    /// </summary>
    public List<MenuElement> listMenu { get; set; }
    /// <summary>
    /// Each item's Name is lowercased later and matched against the cases in
    /// TreeViewItem_MouseLeftButtonUp, so a new entry needs a matching case there. WPF only accepts
    /// identifier-style names, so a Name with spaces or a leading digit throws when set. The click
    /// handler is attached here, so every item built through this method navigates.
    /// </summary>
    public TreeViewItem buildTreeViewItem(string name, string header)
    {
      var item = new TreeViewItem
      {
        FontSize = 17,
        Name = name,
        Header = header,
        Margin = new Thickness(30,15,0,0)
      };
      item.MouseLeftButtonUp += this.TreeViewItem_MouseLeftButtonUp;
      return item;
    }

    /// <summary>
    /// Both entries depend on the same ProductionOrder permission, so the list holds either two
    /// items or none.
    /// </summary>
    public List<TreeViewItem> buildItemsByMenuPO()
    {
      List<TreeViewItem> listItems = new List<TreeViewItem>();
      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.ProductionOrder).Any())
      {
        listItems.Add(buildTreeViewItem(name: "ProductionOrders", header: "Realizadas"));
        listItems.Add(buildTreeViewItem(name:"SuggestedProductionOrder",header: "Sugerida"));
      }
      return listItems;
    }

    /// <summary>
    /// Each permission adds its entries on its own. For example, a user with only MakeTransfer gets
    /// "Nueva" and "Sugerida" and no other entries. The constructor opens this group when any one
    /// of the three permissions is present, so the list it receives here is not empty.
    /// </summary>
    public List<TreeViewItem> buildItemsByMenuTRA()
    {
      List<TreeViewItem> listItems = new List<TreeViewItem>();
      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.Transfers).Any()) {
        listItems.Add(buildTreeViewItem(name: "MadeTransfers", header: "Realizadas"));
      }

      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.InputsByTransfer).Any())
      {
        listItems.Add(buildTreeViewItem(name: "ReceivedTransfers", header: "Recibidas"));
      }

      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.MakeTransfer).Any())
      {
        listItems.Add(buildTreeViewItem(name: "MakeTransfer", header: "Nueva"));
        listItems.Add(buildTreeViewItem(name: "SuggestedTransfer", header: "Sugerida"));
      }

      return listItems;
    }

    public List<TreeViewItem> buildItemsByMenuDEV()
    {
      List<TreeViewItem> listItems = new List<TreeViewItem>();
      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.Devolutions).Any())
      {
        listItems.Add(buildTreeViewItem(name: "ReceivedDevolutions", header: "Recibidas"));
      }
      return listItems;
    }

    /// <summary>
    /// The Transfers permission appears both here and in the transfer group. A user holding
    /// Transfers and CardexReport therefore gets TransferReport and CardexReport, in that order.
    /// </summary>
    public List<TreeViewItem> buildItemsByMenuRPT()
    {
      List<TreeViewItem> listItems = new List<TreeViewItem>();
      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.ReportAudit).Any())
      {
        listItems.Add(buildTreeViewItem(name: "ExistenceReport", header: "Reporte de existencias por lote"));
      }

      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.ProductionOrdersByProducerReport).Any())
      {
        listItems.Add(buildTreeViewItem(name: "ProductionOrderReport", header: "Reporte de diferencias de órdenes de producción"));
      }

      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.Transfers).Any())
      {
        listItems.Add(buildTreeViewItem(name: "TransferReport", header: "Reporte de diferencias de transferencias realizadas"));
      }

      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.CardexReport).Any())
      {
        listItems.Add(buildTreeViewItem(name: "CardexReport", header: "Cardex"));
      }
      return listItems;
    }

    /// <summary>
    /// Entries follow the same independent checks; the constructor opens this group when either
    /// Adjustment or SubProductInProcess is present.
    /// </summary>
    public List<TreeViewItem> buildItemsByMenuINV()
    {
      List<TreeViewItem> listItems = new List<TreeViewItem>();

      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.Adjustment).Any())
      {
        listItems.Add(buildTreeViewItem(name: "Adjustment", header: "Ajustes de Inventario"));
      }

      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.SubProductInProcess).Any())
      {
        listItems.Add(buildTreeViewItem(name: "SubproductInProcess", header: "Entrada de Subproductos"));
      }
      
      return listItems;
    }

    /// <summary>
    /// Every group starts hidden with Number 0. The slot a group lands in is decided by the
    /// constructor, not by its order in this list. The Code values must match the lookups in the
    /// constructor and the branches in createIconMenu.
    /// </summary>
    public void loadMenu()
    {
      listMenu = new List<MenuElement>();

      listMenu.Add(
        new MenuElement {
          Code = "PO",
          IsApply = false,
          Number = 0,
          Name = "Órdenes de producción"
        }
      );

      listMenu.Add(
        new MenuElement
        {
          Code = "TRA",
          IsApply = false,
          Number = 0,
          Name = "Transferencias"
        }
      );

      listMenu.Add(
        new MenuElement
        {
          Code = "DEV",
          IsApply = false,
          Number = 0,
          Name = "Devoluciones"

        }
      );

      listMenu.Add(
        new MenuElement
        {
          Code = "RPT",
          IsApply = false,
          Number = 0,
          Name = "Reportes"
        }
      );

      listMenu.Add(
        new MenuElement
        {
          
          Code = "INV",
          IsApply = false,
          Number = 0,
          Name = "Inventario"
        }
      );
    }

    /// <summary>
    /// A code outside the five listed leaves Icon unassigned, but the colour, the 17x17 size and
    /// the right margin are still applied. The right margin of 10 keeps the icon apart from the
    /// header text placed after it.
    /// </summary>
    public ImageAwesome createIconMenu(string code)
    {
      var icon = new ImageAwesome();
      if (code == "PO")
      {
        icon.Icon = EFontAwesomeIcon.Regular_StickyNote;
      }

      if (code == "TRA")
      {
        icon.Icon = EFontAwesomeIcon.Solid_ExchangeAlt;
      }

      if (code == "DEV")
      {
        icon.Icon = EFontAwesomeIcon.Solid_Undo;
      }

      if (code == "RPT")
      {
        icon.Icon = EFontAwesomeIcon.Solid_Tasks;
      }

      if (code == "INV")
      {
        icon.Icon = EFontAwesomeIcon.Solid_Paperclip;
      }
      icon.Foreground = System.Windows.Media.Brushes.White;
      icon.Width = 17;
      icon.Height = 17;
      icon.Margin = new Thickness(0, 0, 10, 0);
      return icon; 
    }

    public TextBlock createHeaderTextMenu(string name)
    {
      return new TextBlock
      {
        Text = name
      };
    }
    /// <summary>
    /// Number picks one of the five slot pairs; 0 or any value above 5 adds nothing. The icon is
    /// added before the header text, so it comes first among the panel's children. The slot becomes
    /// visible only after its items and header are in place. Each branch returns at once, so an
    /// element fills at most one slot.
    /// </summary>
    public void addItemsToMenu(MenuElement menuElement)
    {
      if(menuElement.Number == 1)
      {
        foreach (var item in menuElement.Items)
        {
          menu1.Items.Add(item);
        }
        panelMenu1.Children.Add(createIconMenu(menuElement.Code));
        panelMenu1.Children.Add(createHeaderTextMenu(menuElement.Name));
        menu1.Visibility = Visibility.Visible;
        return;
      }

      if (menuElement.Number == 2)
      {
        foreach (var item in menuElement.Items)
        {
          menu2.Items.Add(item);
        }
        panelMenu2.Children.Add(createIconMenu(menuElement.Code));
        panelMenu2.Children.Add(createHeaderTextMenu(menuElement.Name));
        menu2.Visibility = Visibility.Visible;
        return;
      }

      if (menuElement.Number == 3)
      {
        foreach (var item in menuElement.Items)
        {
          menu3.Items.Add(item);
        }
        panelMenu3.Children.Add(createIconMenu(menuElement.Code));
        panelMenu3.Children.Add(createHeaderTextMenu(menuElement.Name));
        menu3.Visibility = Visibility.Visible;
        return;
      }

      if (menuElement.Number == 4)
      {
        foreach (var item in menuElement.Items)
        {
          menu4.Items.Add(item);
        }
        panelMenu4.Children.Add(createIconMenu(menuElement.Code));
        panelMenu4.Children.Add(createHeaderTextMenu(menuElement.Name));
        menu4.Visibility = Visibility.Visible;
        return;
      }

      if (menuElement.Number == 5)
      {
        foreach (var item in menuElement.Items)
        {
          menu5.Items.Add(item);
        }
        panelMenu5.Children.Add(createIconMenu(menuElement.Code));
        panelMenu5.Children.Add(createHeaderTextMenu(menuElement.Name));
        menu5.Visibility = Visibility.Visible;
        return;
      }

    }
    /// <summary>
    /// loadMenu must run before the checks below, because each FirstOrDefault lookup expects its
    /// code in listMenu; a missing code would give null and throw on the next line. position grows
    /// only for groups that are granted, so visible groups fill slots from 1 with no gaps. For
    /// example, a user with only Transfers and Adjustment skips PO and DEV: TRA gets 1, RPT gets 2
    /// (Transfers also opens reports) and INV gets 3, while slots 4 and 5 stay empty.
    /// </summary>
    public Menu()
    {
      InitializeComponent();
      loadMenu();
      int position = 0;
      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.ProductionOrder).Any())
      {
        position++;
        var currentMenu = listMenu.Where(c => c.Code == "PO").FirstOrDefault();
        currentMenu.IsApply = true;
        currentMenu.Number = position;
        currentMenu.Items = buildItemsByMenuPO();
      }

      // Any one of the three transfer permissions opens the group; buildItemsByMenuTRA then
      // decides which entries appear.
      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.InputsByTransfer || c.Id == (short)WebPermissions.Transfers || c.Id == (short)WebPermissions.MakeTransfer).Any())
      {
        position++;
        var currentMenu = listMenu.Where(c => c.Code == "TRA").FirstOrDefault();
        currentMenu.IsApply = true;
        currentMenu.Number = position;
        currentMenu.Items = buildItemsByMenuTRA();
      }

      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.Devolutions).Any())
      {
        position++;
        var currentMenu = listMenu.Where(c => c.Code == "DEV").FirstOrDefault();
        currentMenu.IsApply = true;
        currentMenu.Number = position;
        currentMenu.Items = buildItemsByMenuDEV();
      }

      // Transfers alone is enough to open the reports group, because it grants the transfer
      // differences report.
      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.ReportAudit || c.Id == (short)WebPermissions.ProductionOrdersByProducerReport || c.Id == (short)WebPermissions.Transfers || c.Id == (short)WebPermissions.CardexReport).Any())
      {
        position++;
        var currentMenu = listMenu.Where(c => c.Code == "RPT").FirstOrDefault();
        currentMenu.IsApply = true;
        currentMenu.Number = position;
        currentMenu.Items = buildItemsByMenuRPT();
      }

      // Either inventory permission opens the group.
      if (Backend.Context.Permissions.Where(c => c.Id == (short)WebPermissions.Adjustment || c.Id == (short)WebPermissions.SubProductInProcess).Any())
      {
        position++;
        var currentMenu = listMenu.Where(c => c.Code == "INV").FirstOrDefault();
        currentMenu.IsApply = true;
        currentMenu.Number = position;
        currentMenu.Items = buildItemsByMenuINV();
      }

      // Only groups marked as applied are placed; hidden groups still hold Number 0, which
      // addItemsToMenu would ignore in any case.
      foreach (var item in listMenu.Where(c => c.IsApply).ToList())
      {
        addItemsToMenu(item);
      }

    }


    /// <summary>
    /// The confirmation dialog is owned by parent. DialogResult is a nullable bool, so the app
    /// shuts down only on an explicit true; false, or null when the dialog is closed without a
    /// choice, keeps the menu open.
    /// </summary>
    private void btnExit_Click(object sender, RoutedEventArgs e)
    {
      var message = new Message_Window(string.Format("¿Está seguro que desea salir de la aplicación?"), MessageType.Question, parent);
      message.ShowDialog();

      if (message.DialogResult == true)
        System.Windows.Application.Current.Shutdown();
    }
    /// <summary>
    /// The new MainWindow is shown before this window closes, so at least one window stays open
    /// during the switch.
    /// </summary>
    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
      MainWindow mainWindow = new MainWindow();
      mainWindow.Show();
      this.Close();
    }

    /// <summary>
    /// Items built by buildTreeViewItem are the only senders wired here; a sender of any other type
    /// is ignored. Names are compared in lowercase, and a Name with no matching case falls to
    /// default and does nothing.
    /// </summary>
    private void TreeViewItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      var item = sender as TreeViewItem;
      if (item == null) return;
      switch (item.Name.ToLower())
      {
        // In every case the target window is shown first and this menu is closed afterwards, so
        // exactly one of the two is open once the handler finishes.
        case "productionorders":
          var productionOrder = new Evvitro.PO.GUI.ProductionOrderWindowUC.ProductionOrders();
          productionOrder.Show();
          this.Close();
          break;

        case "suggestedproductionorder":
          var suggestedOrders = new Evvitro.PO.GUI.ProductionOrderWindowUC.ProductionOrderSuggested();
          suggestedOrders.Show();
          this.Close();
          break;

        case "madetransfers":
          var transfers = new Evvitro.PO.GUI.TransferWindowUC.Transfers();
          transfers.Show();
          this.Close();
          break;

        case "maketransfer":
          // The transfer windows below receive 0 as their constructor argument; the other targets
          // take no argument.
          var newTransfers = new Evvitro.PO.GUI.TransferWindowUC.MakeTransfer(0);
          newTransfers.Show();
          this.Close();
          break;

        case "suggestedtransfer":
          var suggestTransfer = new Evvitro.PO.GUI.TransferWindowUC.TransferSuggested(0);
          suggestTransfer.Show();
          this.Close();
          break;

        case "receivedtransfers":
          var receivedTransfers = new Evvitro.PO.GUI.TransferWindowUC.InputsByTransfer();
          receivedTransfers.Show();
          this.Close();
          break;

        case "receiveddevolutions":
          var receivedDevolutions = new Evvitro.PO.GUI.TransferWindowUC.Devolutions();
          receivedDevolutions.Show();
          this.Close();
          break;

        case "existencereport":
          var existenceReport = new Evvitro.PO.GUI.ReportsWindowUC.ExistenceReport();
          existenceReport.Show();
          this.Close();
          break;

        case "productionorderreport":
          var productOrderReport = new Evvitro.PO.GUI.ReportsWindowUC.ProductionOrderReport();
          productOrderReport.Show();
          this.Close();
          break;

        case "transferreport":
          var transferReport = new Evvitro.PO.GUI.ReportsWindowUC.TransferReport();
          transferReport.Show();
          this.Close();
          break;

        case "cardexreport":
          var cardexReport = new Evvitro.PO.GUI.ReportsWindowUC.CardexReport();
          cardexReport.Show();
          this.Close();
          break;

        // The adjustment window comes from the audit namespace, unlike the other inventory entry,
        // which opens a production-order window.
        case "adjustment":
          var adjustment = new Evvitro.PO.GUI.AuditWindowUC.Adjustment();
          adjustment.Show();
          this.Close();
          break;

        case "subproductinprocess":
          var subproductInProcess = new Evvitro.PO.GUI.ProductionOrderWindowUC.SubProductInProcess();
          subproductInProcess.Show();
          this.Close();
          break;

        default:
          break;
      }
    }
  }
}
