/*
 * Supplies the translated changelog text and window title to the changelog window's bindings.
 */
using InteractiveGameClientWPF.HelperUI;

namespace InteractiveGameClientWPF.Feature{

    public class ChangelogVM {

        public string Changelog => Lang.Instance.Changelog.Trans;
        public string ChangelogWindowTitle => Lang.Instance.ChangelogTitle.Trans;

    }
}
