namespace ToolsHelper.Tool
{
    /// <summary>
    /// A running process: its id and its program file name, e.g. ATH.exe.
    /// </summary>
    public class ProcessEntry
    {
        public int Pid { get; set; }
        public string Processname { get; set; }
    }
}
