/*
 * Stages are numbered from zero in declaration order, so Starting is 0 and Finished is 11.
 */
namespace Valvavan.SDK.Communication.Backup
{
    public enum RestoreProcedureStages
    {
        Starting,
        BackupDataReading,
        StorageErasing,
        StartingWriting,
        FirstTableWriting,
        SecondTableWriting,
        ThirdTableWriting,
        FourthTableWriting,
        FifthTableWriting,
        SixthTableWriting,
        SeventhTableWriting,
        Finished,
    }
}
