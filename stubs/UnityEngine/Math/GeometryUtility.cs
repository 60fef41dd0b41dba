// Stand-in of Unity's engine API: UnityEngine.GeometryUtility's frustum planes.
using System;

namespace UnityEngine
{
	public static class GeometryUtility
	{
		// False when the box lies wholly behind one of the planes (on the side the normal points away from).
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center;
			Vector3 e = bounds.extents;
			foreach (Plane p in planes)
			{
				Vector3 n = p.normal;
				float reach = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
				if (p.GetDistanceToPoint(c) + reach < 0f)
					return false;
			}
			return true;
		}

		// Fills planes with left, right, bottom, top, near, far; each normal points into the view.
		public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
		{
			Transform t = camera.transform;
			Vector3 p = t.position;
			Vector3 f = t.rotation * Vector3.forward;
			Vector3 r = t.rotation * Vector3.right;
			Vector3 u = t.rotation * Vector3.up;
			float halfV = (float)Math.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			float halfH = halfV * camera.aspect;
			planes[0] = new Plane(r + halfH * f, p);
			planes[1] = new Plane(-r + halfH * f, p);
			planes[2] = new Plane(u + halfV * f, p);
			planes[3] = new Plane(-u + halfV * f, p);
			planes[4] = new Plane(f, p + f * camera.nearClipPlane);
			planes[5] = new Plane(-f, p + f * camera.farClipPlane);
		}
	}
}
