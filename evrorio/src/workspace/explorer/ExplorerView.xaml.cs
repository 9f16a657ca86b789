/*
 * Code-behind for the explorer tree that selects and scrolls to an archive node on request and
 * wires the open-as-explorer command. When DataContext becomes an ExplorerViewModel, the view
 * registers its commands and subscribes to BringIntoViewRequest messages on the ExplorerView
 * token. When an old ExplorerViewModel is replaced, that subscription is dropped. A request walks
 * from the target up its Parent chain, then descends the TreeView level by level, expanding each
 * ancestor and forcing generation of containers that virtualization has not created. If the walk
 * throws on the calling thread, the path is loaded through ExplorerBringer2 and the walk is tried
 * once more.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

using evrorio.annotations;
using evrorio.configuration;
using evrorio.workspace.commands;
using evrorio.workspace.explorer.messages;

namespace evrorio.workspace.explorer
{
    public partial class ExplorerView : UserControl
    {
        /// <summary>
        /// Uses reflection to reach two non-public WPF members: the ItemsControl.ItemsHost
        /// property, which yields the items panel, and Panel.EnsureGenerator. Containers for
        /// virtualized items do not exist until they are generated, so these members are needed to
        /// create them.
        /// </summary>
        private static class Bringer
        {
            private static readonly PropertyInfo ItemsHostPropertyInfo;
            private static readonly MethodInfo EnsureGeneratorMethodInfo;

            static Bringer()
            {
                ItemsHostPropertyInfo = typeof(ItemsControl).GetProperty("ItemsHost", BindingFlags.Instance | BindingFlags.NonPublic);
                EnsureGeneratorMethodInfo = typeof(Panel).GetMethod("EnsureGenerator", BindingFlags.Instance | BindingFlags.NonPublic);
            }

            /// <summary>
            /// Pushes the target and all its ancestors onto a stack, so popping yields the root
            /// first. At each level, a container that is missing is realized by scrolling its index
            /// into view and then fetched by index. Throws InvalidOperationException when a node is
            /// absent from Items or no container can be produced.
            /// </summary>
            public static void BringIntoView([NotNull] ArchiveViewModel item, [NotNull] TreeView tree, ExplorerViewModel vm)
            {
                if (item == null)
                {
                    return;
                }
                var path = new Stack<ArchiveViewModel>();
                var current = item;
                while (current != null)
                {
                    path.Push(current);
                    current = current.Parent;
                }
                if (path.Any() == false)
                {
                    return;
                }
                var node = path.Pop();
                ItemsControl itemsControl = tree;
                while (true)
                {
                    TreeViewItem treeViewItem = itemsControl.ItemContainerGenerator.ContainerFromItem(node) as TreeViewItem;
                    if (treeViewItem == null)
                    {
                        // The container is missing when the item was virtualized away or never
                        // generated.
                        itemsControl.ApplyTemplate();
                        // "ItemsHost" here names a template part. It is unrelated to the property
                        // reached through reflection.
                        var itemsPresenter = (ItemsPresenter)itemsControl.Template.FindName("ItemsHost", itemsControl);
                        if (itemsPresenter != null)
                        {
                            itemsPresenter.ApplyTemplate();
                        }
                        else
                        {
                            itemsControl.UpdateLayout();
                        }
                        var virtualizingPanel = GetItemsHost(itemsControl) as VirtualizingPanel;
                        // Readies the panel's generator so that BringIndexIntoViewPublic below can
                        // realize the container.
                        CallEnsureGenerator(virtualizingPanel);

                        var index = itemsControl.Items.IndexOf(node);
                        if (index < 0)
                        {
                            throw new InvalidOperationException("Node '" + node + "' cannot be fount in container");
                        }
                        virtualizingPanel.UpdateLayout();
                        // Scrolls the index into view, which makes the virtualizing panel generate
                        // the container read just after.
                        virtualizingPanel.BringIndexIntoViewPublic(index);
                        treeViewItem = itemsControl.ItemContainerGenerator.ContainerFromIndex(index) as TreeViewItem;
                    }
                    if (treeViewItem == null)
                    {
                        throw new InvalidOperationException("Tree view item cannot be found or created for node '" + node + "'");
                    }
                    // The comparison is by reference. The loop ends only here or by throwing.
                    if (node == item)
                    {
                        item.IsSelected = true;
                        vm.SelectedArchive = item;
                        treeViewItem.IsSelected = true;
                        treeViewItem.BringIntoView();
                        break;
                    }
                    else
                    {
                        node = path.Pop();
                        // Expanding the ancestor lets its child containers be generated on the
                        // next pass.
                        treeViewItem.IsExpanded = true;
                        itemsControl = treeViewItem;
                    }
                }
            }

            private static Panel GetItemsHost(ItemsControl itemsControl)
            {
                return ItemsHostPropertyInfo.GetValue(itemsControl, null) as Panel;
            }

            private static void CallEnsureGenerator(Panel panel)
            {
                EnsureGeneratorMethodInfo.Invoke(panel, null);
            }
        }

        /// <summary>
        /// Null whenever DataContext is not an ExplorerViewModel.
        /// </summary>
        private ExplorerViewModel ViewModel => DataContext as ExplorerViewModel;

        public ExplorerView()
        {
            InitializeComponent();
        }

        private void RegisterMessages()
        {
            Messenger.Default.Register<ExplorerMessages.BringIntoViewRequest>(this, ExplorerTokens.ExplorerView, MessageHandler);
        }

        private void MessageHandler(ExplorerMessages.BringIntoViewRequest message)
        {
            BringIntoView(message.Archive);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == DataContextProperty && e.OldValue is ExplorerViewModel)
            {
                // Drops every BringIntoViewRequest subscription of this view, whatever its token.
                Messenger.Default.Unregister<ExplorerMessages.BringIntoViewRequest>(this);
            }
            if (e.Property == DataContextProperty && ViewModel != null)
            {
                RegisterCommands();
                RegisterMessages();
            }
            base.OnPropertyChanged(e);
        }

        private async void BringIntoView(ArchiveViewModel target)
        {
            if (target == null)
            {
                return;
            }
            // Allows only one extra attempt: the first failure loads the path, and a second
            // failure ends the loop.
            var retried = false;
            while (true)
            {
                try
                {
                    // CheckBeginInvokeOnUI runs the action directly when already on the UI thread
                    // and queues it otherwise. Only the direct case lets an exception reach the
                    // catch below.
                    DispatcherHelper.CheckBeginInvokeOnUI(() => Bringer.BringIntoView(target, ArchiveView, ViewModel));
                }
                catch (Exception)
                {
                    var location = target.Model?.MakeLocation();
                    // Without a location there is nothing to load, so the attempt ends.
                    if (string.IsNullOrWhiteSpace(location))
                    {
                        break;
                    }
                    // Stops when ExplorerBringer2 finds no node. Otherwise the path is now loaded
                    // and the whole bring is tried once more.
                    if (retried || await ExplorerBringer2.BringIntoMoveAsync(location, false) == null)
                    {
                        break;
                    }
                    retried = true;
                    continue;
                }
                break;
            }
        }

        public ExplorerSortProperty SortProperty { get; set; }

        public ListSortDirection SortDirection { get; set; }

        private void RegisterCommands()
        {
            // Runs on every DataContext change to an ExplorerViewModel.
            ExplorerCommands.Register<ExplorerView>(ExplorerCommandType.OpenAsExplorer, ExplorerCommands_OpenAsExplorer_Executed, ExplorerCommands_OpenAsExplorer_CanExecute);
        }
        
        private void ExplorerCommands_OpenAsExplorer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The cast yields null when nothing is selected, and that null is passed to the
            // helper.
            ExplorerCommands.Helper.OpenAsExplorer(ArchiveView.SelectedItem as ArchiveViewModel);
        }

        private void ExplorerCommands_OpenAsExplorer_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ExplorerCommands.Helper.CanOpenAsExplorer(ArchiveView.SelectedItem as ArchiveViewModel);
            // Marking the event handled stops the CanExecute query from routing further up the
            // tree.
            e.Handled = true;
        }
    }
}
