namespace EVVANOR.StorageMOD.Core
{
    /// <summary>
    /// Converted to and from the game's Storage.StorageCheatMode by number, so the order must
    /// match it.
    /// </summary>
    public enum EVVANORAutoFillMode
    {
        None,
        Manual,
        KeepFull,
        KeepEmpty,
    }
}
