/*
 * A popup menu whose items are supplied to the client on demand and whose clicks come back as
 * client commands. On "LoadItems" it raises PopupOpening with the control the menu opens for, so
 * handlers can change Items, then returns Items; on "Clicked" it accepts only names of visible,
 * enabled items, raises MenuItemClick and, when AutoBubbleComamnd is set, bubbles the event to
 * that control.
 */
using BlazorPlus.Runtime;
using Microsoft.AspNetCore.Components;
using System;
using System.Text.Json;

namespace BlazorPlus
{
    /// <summary>
    /// PopupMenu
    /// </summary>
    public class PlusPopupMenu : PlusControl
    {
        private PlusMenuItem[]? _items;
        private bool _autoBubbleCommand;
        public PlusPopupMenu()
            : base("bpcpopupmenu")
        {
        }

        public PlusMenuItem[]? Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public override void AcceptClientCommand(PlusEventArgs args)
        {
            if (args.Name == "LoadItems")
            {
                if (_popupOpening != null)
                {
                    // Arguments[0] is the ID of the control the menu is opening for.
                    var popupcontrol = Session!.FindControl(Convert.ToInt32(args.Arguments![0]));
                    PlusEventArgs popupopening_args = new PlusEventArgs();
                    popupopening_args.Name = "PopupOpening";
                    popupopening_args.Control = popupcontrol;
                    _popupOpening(this, popupopening_args);
                }

                // Items is read after PopupOpening, so changes made by its handlers are what the
                // client receives.
                args.ReturnValue = Items!;
            }
            else if (args.Name == "Clicked")
            {
                var popupcontrol = Session!.FindControl(Convert.ToInt32(args.Arguments![0]));
                PlusEventArgs evargs = new PlusEventArgs();
                // Arguments[1] carries the clicked item's name.
                evargs.Name = Convert.ToString(args.Arguments![1]);
                // A name not found among visible, enabled items ends the command here, before the
                // base handler runs.
                if (!ContainsItem(Items!, evargs.Name))
                    return;
                evargs.Control = popupcontrol;
                if (_menuItemClicked != null)
                    _menuItemClicked(this, evargs);
                if (AutoBubbleComamnd)
                    popupcontrol.AcceptClientBubble(evargs);
            }
            base.AcceptClientCommand(args);

        }
        /// <summary>
        /// 是否自动冒泡命令 auto bubble comamnd
        /// </summary>
        public bool AutoBubbleComamnd
        {
            get { return _autoBubbleCommand; }
            set { _autoBubbleCommand = value; }
        }

        /// <summary>
        /// Searches depth first; a hidden or disabled item cuts off its whole subtree, so a sub
        /// item under it is never matched.
        /// </summary>
        private bool ContainsItem(PlusMenuItem[] items, string name)
        {
            //judge is visible and enable
            foreach (var it in items)
            {
                if (!it.Visible || !it.Enabled)
                    continue;
                if (it.Name == name)
                    return true;
                if (it.SubItems != null)
                {
                    if (ContainsItem(it.SubItems, name))
                        return true;
                }
            }
            return false;
        }

        private EventHandler<PlusEventArgs>? _popupOpening;
        /// <summary>
        /// fired when the popupmenu is loading its items
        /// </summary>
        public event EventHandler<PlusEventArgs>? PopupOpening
        {
            add { _popupOpening += value; }
            remove { _popupOpening -= value; }
        }
        private EventHandler<PlusEventArgs>? _menuItemClicked;
        /// <summary>
        /// menu item has click
        /// </summary>
        public event EventHandler<PlusEventArgs>? MenuItemClick
        {
            add
            {
                _menuItemClicked += value;
            }
            remove
            {
                _menuItemClicked -= value;
            }
        }
    }
}
