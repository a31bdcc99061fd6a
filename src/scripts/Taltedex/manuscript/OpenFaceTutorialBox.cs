/*
 * A manuscript expression that opens a tutorial box under the "faceTutorialBox" name. It reuses
 * the OpenTutorialBox flow and only replaces the window it creates with a FaceTutorialBox.
 */
namespace taltedex.manuscript {
    using taltedex.ui;
    using ni.manuscript.expressions;
    using ni.manuscript.expressions.functions;

    public class OpenFaceTutorialBox : OpenTutorialBox {
        public OpenFaceTutorialBox() : base("faceTutorialBox") { }

        public override IManuscriptExpression create() {
            return new OpenFaceTutorialBox();
        }

        override protected void createMessageBox() {
            myMessageWindow = ni.game.based.BaseObject.createObject<FaceTutorialBox>();
        }
    }
}
