/*
 * Holds four integer insets and compares them by value.
 */
using System;

[Serializable]
public class UniWebViewEdgeInsets {
  public int top;
  public int left;
  public int bottom;
  public int right;

  public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight) {
    top = aTop;
    left = aLeft;
    bottom = aBottom;
    right = aRight;
  }

  public override int GetHashCode ()
  {
    // Summing the fields keeps equal insets' hashes equal, but different insets can collide. For
    // example, (1,2,3,4) and (4,3,2,1) both sum to 10.
    return (top + left + bottom + right).GetHashCode();
  }

  public override bool Equals (object obj)
  {
    if (obj == null || GetType () != obj.GetType ()) {
      return false;
    }
    var other = (UniWebViewEdgeInsets)obj;
    return this.top == other.top && this.left == other.left &&
    this.bottom == other.bottom && this.right == other.right;
  }

  public static bool operator == (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2) {
    // Both operators call Equals on the left operand, so that operand must not be null.
    return inset1.Equals (inset2);
  }
  
  public static bool operator != (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2) {
    return !inset1.Equals (inset2);
  }
  
}
