namespace CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.TaskParameters
{
    /// <summary>
    /// A named input value for a step.
    /// </summary>
    public class StepInputVariableTemplate
    {
        public string Name { get; set; }
        public object Value { get; set; } //Do not use Variant as it cannot be serialized.
    }
}
