/*
 * Names where a step runs as an endpoint and local environment pair, with value equality over both
 * strings and a check that both are filled in.
 */
using System.Collections.Generic;
using CloudStairsEndPointCore.Domain.Validation;

namespace CloudStairsEndPointCore.Domain.BusinessTasks.Template
{
    public class StepRunHostId
    {
        public StepRunHostId()
        {
        }

        public StepRunHostId(string endPointId, string localEnvironmentId)
        {
            EndPointId = endPointId;
            LocalEnvironmentId = localEnvironmentId;
        }

        public string EndPointId { get; set; }
        public string LocalEnvironmentId { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as StepRunHostId;
            if(other==null)
            {
                return false;
            }
            // string.Compare treats two nulls as equal but ranks null below empty, so null and
            // empty are unequal here even though GetHashCode maps both to the same value.
            return string.Compare(EndPointId, other.EndPointId) == 0 && 
                   string.Compare(LocalEnvironmentId, other.LocalEnvironmentId) == 0;
        }

        public override int GetHashCode()
        {
            // Null counts as empty, so equal objects always get equal codes; the XOR also gives
            // (a, b) and (b, a) the same code.
            return (EndPointId??"").GetHashCode() ^
                   (LocalEnvironmentId??"").GetHashCode();
        }

        internal ValidationResult Validate()
        {
            var errorMessages = new List<string>();
            if(string.IsNullOrEmpty(EndPointId))
            {
                errorMessages.Add("EndPointId is missing");
            }
            if(string.IsNullOrEmpty(LocalEnvironmentId))
            {
                errorMessages.Add("LocalEnvironmentId is missing");
            }
            // Gives two messages when both fields are null or empty, and an empty list when both
            // are set.
            return new ValidationResult(errorMessages, null);
        }
    }
}
