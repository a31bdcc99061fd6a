/*
 * Opens the test window, closes it, and opens it again, checking that the new checkbox reuses the
 * closed copy's mesh, that the mesh's collider serves as its hover collider, and that a click on
 * it still checks it.
 */
using ni.animation.mesh;
using ni.game.based.ui;
using Xunit;

namespace Tests.UI
{
    public class WindowTests
    {
        [Fact]
        public void ReopenedWindowGetsBackTheMeshesOfItsClosedCopy()
        {
            MeshAnimator closedMesh;
            using (UiScene scene = new UiScene())
            {
                closedMesh = scene.Child<NICheckboxMesh>("Checkbox").myMeshAnimator;
            }
            // the closed window's controls gave their meshes back to the pool, alive
            Assert.True(closedMesh.isAlive());

            using (UiScene scene = new UiScene())
            {
                NICheckboxMesh checkbox = scene.Child<NICheckboxMesh>("Checkbox");
                Assert.Same(closedMesh, checkbox.myMeshAnimator);
                // The reused mesh must come back wired to this checkbox before the click is tried.
                Assert.Same(checkbox.myMeshAnimator.getCollider(), checkbox.getHoverCollider());
                UiScene.Click(UiScene.ScreenPoint(checkbox.transform.position));
                Assert.True(checkbox.isChecked());
            }
        }
    }
}
