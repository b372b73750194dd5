namespace RollBackLib.src.core
{
	/// <summary>
	/// What a run is doing when it notifies its update handler. Names that stand for the same
	/// event share one value, so every reader of a notification sees it.
	/// </summary>
	public enum CurrentOperation
	{
		Finished,
		eOP_SCANNING,
		eOP_TRANSFER_FILES,
		eOP_FILE_MOVE_START,
		eOP_MOVING_FILES,
		eOP_FILE_MOVE_COMPLETE,
		eOP_FILE_MOVE_END,
		eOP_PAUSING,
		eOP_PAUSED = eOP_PAUSING,
		BackupFinished,
		eOP_DONE = BackupFinished,
		eOP_ABORTED = BackupFinished,
		FileError,
		eOP_FILE_MOVE_FAILED = FileError,
		eOP_FILE_MOVE_COMPLETE_EXCEPTION = FileError,
		eOP_FILE_MOVE_COMPLETE_NODISK = FileError,
		Failure,
		ErrorInScheduler,
		CreatingDirectory,
		PruningDirectoryItem,
		ComputingDestinationSizes,
		ScheduledSave,
		SaveJob = ScheduledSave
	}
}
