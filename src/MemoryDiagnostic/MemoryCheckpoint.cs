/*
 * Holds a text label paired with a memory usage figure, both fixed when assembly-internal code
 * constructs it.
 */
namespace MemoryDiagnostic
{
    public class MemoryCheckpoint
    {
        internal MemoryCheckpoint(string text, long memoryUsage)
        {
            this.Text = text;
            this.MemoryUsage = memoryUsage;
        }

        public string Text { get; private set; }

        public long MemoryUsage { get; private set; }
    }
}
