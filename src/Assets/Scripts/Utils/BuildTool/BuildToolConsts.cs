namespace Assets.Scripts.Utils.BuildTool
{
    // What a build runs as (the "-t" command line argument, e.g. "-t Server").
    public static class BuildToolConsts
    {
        public enum ClientType
        {
            Server,
            Host,
            Local,
            Remote
        }
    }
}
