using System;
using System.IO;
using System.Linq;
using CloudStairsFramework.Domain.Configuration;
using SoltaRo.ApplicationServices;

// Designs a one-step Sys task that sorts its input, persists it, fills its parameters for the
// endpoint, runs it there through the broker and prints the result and the debug output.
// Usage: ClientExample [client.pfx.b64 file] [endpoint id]
var certificateFile = args.Length > 0 ? args[0] : "run/client.pfx.b64";
var endPointId = args.Length > 1 ? args[1] : "demo-endpoint";
var client = new Client(File.ReadAllText(certificateFile).Trim());

var project = client.Designer.NewProject();
var step = client.Designer.StepTypes.Single(t => t.Type == "SysEnvironment").NewStep();
step.Name = "sort";
var config = (ConfigurationSettings)step.RuntimeConfig;
config["Command"] = "sh";
config["Arguments"] = "-c \"echo sorting for $CALLER 1>&2; sort\"";
step.InputVariables.Add("CALLER");
project.Steps.Add(step);
var taskXml = client.Designer.Persist(project);

var parameters = client.Designer.ExportParameters(project);
parameters.EndPointId = endPointId;
parameters.Steps[0].EnvironmentId = "local";
parameters.Steps[0].InputDocument = "pear\napple\nfig\n";
parameters.Steps[0].InputVariables[0].Value = Environment.UserName;

var invoker = client.NewInvoker("cloudstairs", "cloudstairs");
invoker.TaskTemplateXml = taskXml;
invoker.ParametersXml = client.NewParametersEditor().ToXml(parameters);
invoker.OnDebugOutput += text => Console.WriteLine("debug: " + text);
Console.WriteLine("result:");
Console.Write(invoker.Invoke());
