using UnityEngine;

namespace Welderix.Util {
public class MathUtil
{
   /// <summary>
   /// Takes out the component along n. n does not need to be unit length, but a zero n gives NaN.
   /// </summary>
   static public Vector3 ProjectToPlane(Vector3 v, Vector3 n)
   {
      n = Vector3.Normalize(n);
      return v - Vector3.Dot(v, n) * n;
   }

   static public Vector3 RotateToPlane(Vector3 v, Vector3 n)
   {
      Vector3 p = MathUtil.ProjectToPlane(v, n);
      // When v is almost parallel to n the projection collapses. This swaps in a fallback
      // direction in the plane: n crossed with the x or the y axis, whichever n runs less along.
      if (p.magnitude < 0.00001f)
      {
         p = Vector3.Cross(n, Mathf.Abs(n.x) < Mathf.Abs(n.y) ? new Vector3(1, 0, 0) : new Vector3(0, 1, 0));
      }
      // Keeps the original length. For example, v=(3,4,0) with n=(0,0,1) stays length 5.
      return Vector3.Normalize(p) * v.magnitude;
   }
}

}
