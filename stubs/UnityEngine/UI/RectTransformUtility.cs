// Part of the plain engine stand-in: RectTransformUtility. Nothing is projected here: a screen point is read as a
// point on the canvas plane in world space (as for an overlay canvas) and brought into the rect's local space.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            localPoint = new Vector2(p.x, p.y);
            return true;
        }
    }
}
