/*
 * A named step input; only assembly code can set Name.
 */
namespace AlveRo.Model.TaskParameters {

    public class InputVariable {
        internal InputVariable() {
        }

        public string Name { get; internal set; }

        public object Value { get; set; }
    }
}
