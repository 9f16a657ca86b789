/*
 * Lets a UI element accept dragged files and folders. While a drag is over it, the element shows a
 * drop-region adorner, and on drop it passes the accepted entries to a bound command. On drag
 * enter, the dragged paths are filtered against the suffixes that file plugins report, and the
 * result is cached in _files and _canDrop. Drag over reuses that cached result, drag leave clears
 * the file list, and drop hands _files to DropExecuted. IsDropReady is checked again at each later
 * step, so the host can stop accepting while a drag is already in progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;
using evrorio.corelib.asyncex.command;
using evrorio.corelib.dragdrop.adorners;
using evrorio.corelib.service;
using evrorio.corelib.service.plugin.abstracts;
using evrorio.pluginlib.abstracts;

namespace evrorio.workspace.behaviors {
	public sealed class FileDropBehavior : Behavior<UIElement> {
		private static readonly DependencyProperty IsDropReadyProperty = DependencyProperty.Register("IsDropReady", typeof(bool), typeof(FileDropBehavior), new FrameworkPropertyMetadata(true));
		private static readonly DependencyProperty DropExecutedProperty = DependencyProperty.Register("DropExecuted", typeof(ICommand), typeof(FileDropBehavior), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Holds the element's AllowDrop value from before attaching, so OnDetaching can put it
		/// back.
		/// </summary>
		private bool _allowDrop;
		public bool IsDropReady { 
			get {
				return (bool)GetValue(IsDropReadyProperty);
			}
			set {
				SetValue(IsDropReadyProperty, value);
			}
		}
		private IReadOnlyCollection<FileInfo> _files;
		private bool _canDrop;
		private Adorner _adorner;
		public ICommand DropExecuted { 
			get {
				return (ICommand)GetValue(DropExecutedProperty);
			}
			set {
				SetValue(DropExecutedProperty, value);
			}
		}

		/// <summary>
		/// Returns false and leaves _files untouched when the data is not a file drop or the plugin
		/// service or its suffix list is missing. Otherwise it stores the filtered list, even when
		/// it is empty. Extension includes its leading dot and is compared as returned.
		/// </summary>
		private bool CheckDataType(DragEventArgs e) {
			if(e.Data.GetDataPresent(DataFormats.FileDrop) == false) {
				return false;
			}
			var data = e.Data.GetData(DataFormats.FileDrop) as string[];
			if(data == null) {
				return false;
			}
			// The directory test comes first, so Length is read only for files. Empty files and
			// files without an extension are discarded here.
			var fileInfo = data.Select(x => new FileInfo(x)).Where(x => (x.Attributes & FileAttributes.Directory) != 0 || (x.Length > 0 && !string.IsNullOrEmpty(x.Extension)));
			var service = ServiceManager.GetInstance<IPluginService>();
			if(service == null) {
				return false;
			}
			var supports = service.GetPluginSupportSuffixes<IFilePlugin>();
			if(supports == null) {
				return false;
			}
			_files = new List<FileInfo>(fileInfo.Where(x => (x.Attributes & FileAttributes.Directory) != 0 || supports.Contains(x.Extension)));
			return _files.Count > 0;
		}
		/// <summary>
		/// Copy tells the drag source that the drop is accepted. The flag is returned unchanged so
		/// callers can store it in the same statement.
		/// </summary>
		private bool SetEffects(DragEventArgs e, bool checkDataTypeResult) {
			if(checkDataTypeResult) {
				e.Effects = DragDropEffects.Copy;
			} else {
				e.Effects = DragDropEffects.None;
			}
			return checkDataTypeResult;
		}
		/// <summary>
		/// Enabling adds a new DropRegionAdorner to the target's adorner layer. Disabling removes
		/// the last one added, and does nothing when none is held.
		/// </summary>
		private void UpdateAdorner(bool isEnabled) {
			var target = AssociatedObject;
			if(isEnabled) {
				_adorner = new DropRegionAdorner(target);
				AdornerLayer.GetAdornerLayer(target).Add(_adorner);
			} else {
				if(_adorner != null) {
					AdornerLayer.GetAdornerLayer(target).Remove(_adorner);
					_adorner = null;
				}
			}
		}

		private void AssociatedObject_OnPreviewDragEnter(object sender, DragEventArgs e) {
			_canDrop = SetEffects(e, CheckDataType(e));
			UpdateAdorner(IsDropReady && _canDrop);
			// Marking the tunneling event handled stops inner elements from treating the drag as
			// unhandled and reacting to it themselves.
			e.Handled = true;
		}

		private void AssociatedObject_OnPreviewDragOver(object sender, DragEventArgs e) {
			// Uses the check cached on drag enter instead of re-reading the drag data on every
			// move.
			SetEffects(e, IsDropReady && _canDrop);
			e.Handled = true;
		}

		private void AssociatedObject_OnPreviewDragLeave(object sender, DragEventArgs e) {
			e.Effects = DragDropEffects.None;
			// Drops the cached file list and hides the adorner when the pointer leaves the
			// element.
			_files = null;
			UpdateAdorner(false);
			e.Handled = true;
		}

		private void AssociatedObject_OnPreviewDrop(object sender, DragEventArgs e) {
			if(IsDropReady && _canDrop) {
				// The command receives the cached list wrapped in a CommandParameterPack. Nothing
				// runs when DropExecuted is unset.
				DropExecuted?.Execute(new CommandParameterPack(_files));
			}
			UpdateAdorner(false);
			e.Handled = true;
		}

		protected override void OnAttached() {
			base.OnAttached();
			_allowDrop = AssociatedObject.AllowDrop;
			// AllowDrop must be true for the element to receive drag events at all.
			AssociatedObject.AllowDrop = true;
			AssociatedObject.PreviewDragEnter += AssociatedObject_OnPreviewDragEnter;
			AssociatedObject.PreviewDragOver += AssociatedObject_OnPreviewDragOver;
			AssociatedObject.PreviewDragLeave += AssociatedObject_OnPreviewDragLeave;
			AssociatedObject.PreviewDrop += AssociatedObject_OnPreviewDrop;
		}
		protected override void OnDetaching() {
			AssociatedObject.AllowDrop = _allowDrop;
			AssociatedObject.PreviewDragEnter -= AssociatedObject_OnPreviewDragEnter;
			AssociatedObject.PreviewDragOver -= AssociatedObject_OnPreviewDragOver;
			AssociatedObject.PreviewDragLeave -= AssociatedObject_OnPreviewDragLeave;
			AssociatedObject.PreviewDrop -= AssociatedObject_OnPreviewDrop;
			base.OnDetaching();
		}
	}
}
