namespace evrorio.workspace.commands {

	/// <summary>
	/// The commands ExplorerCommands creates; the name is also the command's name.
	/// </summary>
	public enum ExplorerCommandType {
		OpenAsExplorer,
	}
}
