namespace common
{
    /// <summary>
    /// Sets up the shared runner and the memory watch once per run.
    /// </summary>
    public class Common : InstanceTemplate<Common>
    {
        public void Init()
        {
            CommonApplication.Create();
            MemoryMgr.instance.Init();
        }
    }
}
