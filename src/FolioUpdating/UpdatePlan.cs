/*
 * A mutable data holder of public fields, with no behavior or validation.
 */
namespace FolioUpdating {
    public sealed class UpdatePlan {
        /// <summary>
        /// Each field stays zero or null until a caller assigns it.
        /// </summary>
        public int Parent;
        public string Target;
        public string OriginalHash;
        public string NewHash;
        public string Version;
        public string[] OpenFiles;
    }
}
