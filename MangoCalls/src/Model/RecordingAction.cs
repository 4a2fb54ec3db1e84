/*
 * Recording actions: play or download, with Play as zero.
 */
namespace MangoCalls.Model
{
    public enum RecordingAction
    {
        Play,
        Download,
    }
}
