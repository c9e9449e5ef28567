/*
 * Holds an item type's script text, its language and an ordered list of custom actions, and can
 * merge another script into itself. AppendCustomActions checks that the languages match, joins the
 * texts and appends the actions. Equals and GetHashCode use the same three fields.
 */
using System;
using System.Collections.Generic;

namespace com.melmedex.ingress.connector.model.spec {
    public class ModelScript {
        private String scriptLanguage = "bsh";
        private String script;
        private LinkedList<CustomAction> customActions = new LinkedList<CustomAction>();

        public String Script {
            get { return script; }
            set {
                this.script = value;
            }
        }
        public String ScriptLanguage {
            get { return scriptLanguage; }
            set {
                this.scriptLanguage = value;
            }
        }
        public LinkedList<CustomAction> CustomActions {
            get { return customActions; }
            set {
                this.customActions = value;
            }
        }

        public ModelScript() {

        }

        /// <summary>
        /// Copies the fields and puts the action references into a new list, so adding actions to
        /// the copy leaves the original's list unchanged.
        /// </summary>
        public ModelScript(ModelScript other) {
            script = other.script;
            scriptLanguage = other.scriptLanguage;
            foreach (CustomAction action in other.customActions)
                customActions.AddLast(action);
        }

        /// <summary>
        /// A null or empty language keeps the default scriptLanguage.
        /// </summary>
        public ModelScript(String script, String language) {
            this.script = script;
            if (language != null && !language.Length.Equals(0)) {
                scriptLanguage = language;
            }
        }

        public void AddCustomAction(CustomAction action) {
            customActions.AddLast(action);
        }

        /// <summary>
        /// Throws before changing anything if the languages differ. A non-empty script is joined
        /// with a newline, so "a" plus "b" gives "a\nb", and a null current script takes the new
        /// text as is. The other script's actions go after the existing ones.
        /// </summary>
        public void AppendCustomActions(ModelScript actions) {
            if (!actions.ScriptLanguage.Equals(scriptLanguage))
                throw new Exception("Language mismatch for custom type actions");

            String additionalScript = actions.Script;
            if (additionalScript != null && !additionalScript.Length.Equals(0))
                script = script == null ? additionalScript : script + "\n" + additionalScript;

            foreach (CustomAction action in actions.CustomActions)
                customActions.AddLast(action);
        }

        /// <summary>
        /// An object of another type, or null, falls back to base.Equals, which is reference
        /// equality, so the result is false.
        /// </summary>
        public override Boolean Equals(Object obj) {
            if (obj == null || !obj.GetType().Equals(GetType())) {
                return base.Equals(obj);
            }

            ModelScript other = (ModelScript)obj;

            if (!String.Equals(scriptLanguage, other.scriptLanguage))
                return false;
            if (!String.Equals(script, other.script))
                return false;
            if (!com.melmedex.ingress.connector.utils.Utils.CollectionEquals<CustomAction>(customActions, other.customActions))
                return false;
            return true;
        }

        /// <summary>
        /// Combines the script, the language and each action in list order with multiplier 31,
        /// treating nulls as 0. With null script and language and no actions, the result is 31*31 =
        /// 961.
        /// </summary>
        public override int GetHashCode() {
            int primeNumber = 31;
            int result = 1;
            result = primeNumber * result + ((script == null) ? 0 : script.GetHashCode());
            result = primeNumber * result + ((scriptLanguage == null) ? 0 : scriptLanguage.GetHashCode());

            foreach (CustomAction action in customActions) {
                result = primeNumber * result + ((action == null) ? 0 : action.GetHashCode());
            }

            return result;
        }
    }
}
