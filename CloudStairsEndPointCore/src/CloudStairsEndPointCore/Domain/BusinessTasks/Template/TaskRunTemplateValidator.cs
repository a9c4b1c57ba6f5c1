/*
 * Produces a ValidationResult for a TaskRunTemplate through a ValidationResultBuilder; no rule is
 * applied to the template before ToResult is called.
 */
using CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel;
using CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.TaskParameters;
using CloudStairsEndPointCore.Domain.Validation;

namespace CloudStairsEndPointCore.Domain.BusinessTasks.Template
{
    class TaskRunTemplateValidator
    {
        public ValidationResult Validate(TaskRunTemplate taskRunTemplate)
        {
            var validationResultBuilder = new ValidationResultBuilder();
            
            return validationResultBuilder.ToResult();
        }
    }
}
