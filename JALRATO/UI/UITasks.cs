using System.Collections.Generic;

namespace JALRATO.UI
{
    public enum ScriptButtonLocation
    {
        Left = 0,
        Row = 1,
        ItemForm = 2,
        UnderPropertyGrid = 3,
        RibbonHome = 4
    }

    public enum ActionType
    {
        Update = 0
    }

    public enum ChainedTaskType
    {
        Method = 0
    }

    /// <summary>A script button of a business object: a chain of steps, each calling a method of the object by name.</summary>
    public class UITasks
    {
        public enum ScriptStepTypes
        {
            CallMethod = 0
        }

        public UITasks(object pBO)
        {
            BO = pBO;
        }

        public object BO { get; }
        public ScriptButtonLocation ButtonLocation { get; set; }
        public string CaptionKey { get; set; }
        public string IconName { get; set; }

        /// <summary>The steps: (step type, name of the method to call).</summary>
        public List<KeyValuePair<int, string>> Steps { get; } = new List<KeyValuePair<int, string>>();

        public void AddCallMethod(int pStepType, string pMethodName) => Steps.Add(new KeyValuePair<int, string>(pStepType, pMethodName));

        public void AddCallMethod(ActionType pType, string pMethodName) => AddCallMethod((int)pType, pMethodName);

        public void AddCallMethod(ChainedTaskType pType, string pMethodName) => AddCallMethod((int)pType, pMethodName);
    }
}
