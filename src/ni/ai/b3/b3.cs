namespace ni.ai.b3 {
  using UnityEngine;

  public interface IActor {
    
    void addSteerDirection(Vector3 direction);
    
    void lookAt(Vector3 direction);
    
    Vector3 getPosition();
    
    Vector3 getTarget();
    
    void setTarget(Vector3 target);

  }

  /// <summary>
  /// ILookupTable used to look up behavior tree nodes by key.
  /// </summary>
  public interface ILookupTable {
    
    /// <summary>
    /// May return null for an unknown key; SetB3 guards against that.
    /// </summary>
    Node get(ni.utils.str.Str key);
  }

  /// <summary>
  /// Result of executing a <see cref="Node"/>.
  /// </summary>
  public enum NodeResult {
    
    Success,
    
    Failure,
    
    /// <summary>
    /// Returned while work is pending, as RandomDelay does until its deadline passes.
    /// </summary>
    Running
  }
}
