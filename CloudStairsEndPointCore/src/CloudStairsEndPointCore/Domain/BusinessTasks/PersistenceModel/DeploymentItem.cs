/*
 * Plain data holder for one deployment entry: name, description, type tag and configuration XML
 * text.
 */
namespace CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel
{
    public class DeploymentItem
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string DeploymentType { get; set; }
        public string DeploymentConfigXml { get; set; }
    }
}
