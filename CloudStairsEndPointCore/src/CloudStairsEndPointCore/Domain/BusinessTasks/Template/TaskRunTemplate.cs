/*
 * Keeps a task template and its step parameters as two XML strings, each paired with a
 * TrustedTemplate wrapper that turns the XML back into an object through the signing and
 * export/import services. Only the strings are serialized, since the wrappers carry [XmlIgnore],
 * so Initialize must run before either wrapper is read. Setting either string drops its wrapper,
 * and reading a missing wrapper throws ApplicationException.
 */
using System.Xml.Serialization;
using CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel;
using CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.TaskParameters;
using CloudStairsEndPointCore.Domain.DataMapping;
using TaltaRio.Domain.Services;

namespace CloudStairsEndPointCore.Domain.BusinessTasks.Template
{
    public class TaskRunTemplate 
    {
        /// <summary>
        /// Leaves strings and wrappers null; state arrives later through the XML properties.
        /// </summary>
        public TaskRunTemplate()
        {
        }

        TrustedTemplate<TaskTemplate> _trustedTaskTemplate;
        TrustedTemplate<StepsParametersTemplate> _trustedTaskParameters;
        string _taskTemplateXml;
        string _taskParametersXml;

        /// <summary>
        /// Sets the template wrapper and copies its XML; the parameters wrapper stays null, so
        /// TrustedTaskParameters throws until Initialize runs.
        /// </summary>
        internal TaskRunTemplate(TrustedTemplate<TaskTemplate> trustedTaskTemplate)
        {
            TrustedTaskTemplate = trustedTaskTemplate;
        }

        internal TaskRunTemplate(string taskRunTemplateXml)
        {
            TaskTemplateXml = taskRunTemplateXml;
        }

        /// <summary>
        /// Rebuilds both wrappers from the current strings; a null string still yields a wrapper
        /// holding null XML.
        /// </summary>
        internal void Initialize(TrustedXmlSigningService trustedXmlSigningService, XmlExportImportService exportImportService)
        {
            TrustedTaskTemplate = new TrustedTemplate<TaskTemplate>(TaskTemplateXml, trustedXmlSigningService, exportImportService);
            TrustedTaskParameters = new TrustedTemplate<StepsParametersTemplate>(TaskParametersXml, trustedXmlSigningService, exportImportService);
        }

        public string TaskTemplateXml
        {
            get
            {
                return _taskTemplateXml;
            }
            set
            {
                // Clearing comes first because the private setter also nulls _taskTemplateXml;
                // assigning the field afterwards keeps the new value.
                TrustedTaskTemplate = null;
                _taskTemplateXml = value;
            }
        }

        public string TaskParametersXml
        {
            get
            {
                return _taskParametersXml;
            }
            set
            {
                // Clears the field directly, so TrustedTaskParameters throws until Initialize runs
                // again.
                _trustedTaskParameters = null;
                _taskParametersXml = value;
            }
        }

        [XmlIgnore]
        internal TrustedTemplate<TaskTemplate> TrustedTaskTemplate
        {
            get
            {
                if (_trustedTaskTemplate == null)
                {
                    throw new System.ApplicationException("Not initialized yet(TrustedTaskTemplate)");
                }
                return _trustedTaskTemplate;
            }
            private set
            {
                _trustedTaskTemplate = value;
                if (_trustedTaskTemplate != null)
                {
                    // Keeps TaskTemplateXml equal to the wrapper's XML after each assignment.
                    _taskTemplateXml = _trustedTaskTemplate.TemplateXml;
                }
                else
                {
                    _taskTemplateXml = null;
                }
            }
        }

        [XmlIgnore]
        internal TrustedTemplate<StepsParametersTemplate> TrustedTaskParameters
        {
            get
            {
                if (_trustedTaskParameters == null)
                {
                    throw new System.ApplicationException("Not initialized yet(TrustedTaskParameters)");
                }
                return _trustedTaskParameters;
            }
            private set
            {
                _trustedTaskParameters = value;
                if (_taskParametersXml != null)
                {
                    _taskParametersXml = _trustedTaskParameters.TemplateXml;
                }
                else
                {
                    _taskParametersXml = null;
                }
            }
        }
    }
}
