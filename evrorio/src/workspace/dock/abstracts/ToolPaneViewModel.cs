/*
 * Base for tool panes whose display name is a localized UI string, looked up by the id passed to
 * the constructor. That id also becomes ContentId. The pane listens for configuration changes and
 * looks the name up again when the language has changed. Cleanup removes that registration.
 */
using evrorio.annotations;
using evrorio.configuration;
using evrorio.configuration.messages;

namespace evrorio.workspace.dock.abstracts {
	public abstract class ToolPaneViewModel : PaneViewModel {
		private readonly string _nameLid;
		private string _name;
		[NotNull]
		public string Name {
			get {
				return _name;
			}
			private set {
				Set(ref _name, value);
			}
		}
		private bool _isVisible = true;
		public bool IsVisible {
			get {
				return _isVisible;
			}
			set {
				Set(ref _isVisible, value);
			}
		}

		protected ToolPaneViewModel([NotNull]string nameLid) {
			_nameLid = nameLid;
			ContentId = _nameLid;
			UpdateName();
			RegisterMessages();
		}

		private void RegisterMessages() {
			MessengerInstance.Register<ConfigurationChangedMessage>(this, OnReceived_ConfigurationChangedMessage);
		}

		private void OnReceived_ConfigurationChangedMessage([NotNull] ConfigurationChangedMessage message) {
			if(message.OldSystem.Language != AppConfig.Current.System.Language) {
				UpdateName();
			}
		}

		private void UpdateName() {
			// When no string is found for the id, Name keeps its previous value.
			var uiString = AppConfig.Current.FindUiString(_nameLid);
			if(uiString != null) {
				Name = uiString.Text;
			}
		}

		public override void Cleanup() {
			MessengerInstance.Unregister<ConfigurationChangedMessage>(this, OnReceived_ConfigurationChangedMessage);
			base.Cleanup();
		}
	}
}
