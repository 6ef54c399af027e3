namespace MideRel.Utils
{
    // The coroutine host under its newer name: the same JBMonoHelper object.
    public static class DalbeNia
    {
        public static JBMonoHelper HelperGameObject
        {
            get { return JBMonoHelper.HelperGameObject; }
        }
    }
}
