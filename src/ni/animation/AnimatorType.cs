/*
 * Names three animator kinds; meshAnimator is 0 and therefore the default.
 */
namespace ni.animation {

  public enum AnimatorType {

    meshAnimator,
    splineAnimator,
    spineAnimator
  }
}
