namespace Welbeza
{
    /// <summary>
    /// New unique ids (the same series as ALCommon.GenerateUniqueID).
    /// </summary>
    public partial class UniqueID
    {
        public static void Read(ref ulong NewUniqueID)
        {
            ALCommon.GenerateUniqueID(ref NewUniqueID);
        }
    }
}
