/*
 * Each frame, while the parent carries an ImageTargetBehaviour, this projects the target's four
 * corners through the render camera into viewport space. It then judges the projected quad by its
 * area and by whether the screen centre lies inside it. Check reports Undersize, Oversize or
 * Deviate to colorQuadTips at the first test that fails, and Update reports OK otherwise. The
 * quad's material turns red or green to match.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

using EasyAR;

public class ColorQuad : MonoBehaviour {

    private ImageTargetBehaviour imageTargetBehaviour;//目标图片对象
    public ColorQuadTips colorQuadTips;
    private float acreage;//目标图片面积
    private Camera camera;

	/// <summary>
	/// Filled in perimeter order (-x,+z), (-x,-z), (+x,-z), (+x,+z), so a fan from corner 0 splits
	/// the quad into two triangles.
	/// </summary>
	private Vector3[] targetAnglePoint = new Vector3[4];//目标图片的四个角在世界坐标系中的坐标
	private Color red  = new Color (210f / 255f, 105f / 255f, 30f / 255f, 0.5f);
	private Color green = new Color (0f / 255f, 255f / 255f, 0f / 255f, 0.4f);
    // Use this for initialization
    void Start () {
		if (this.transform.parent) {
			imageTargetBehaviour = this.transform.parent.GetComponent<ImageTargetBehaviour> ();
		}
        camera = FindObjectOfType<RenderCameraBehaviour>().GetComponent<Camera>();
	}

	// Update is called once per frame
	void Update () {
		if (imageTargetBehaviour) {
            // Divides by the longer side and halves the result, so the corners span -0.5..0.5
            // along that side; a size of (4, 2) gives (0.5, 0.25).
            Vector2 Size = imageTargetBehaviour.Target.Size / System.Math.Max(imageTargetBehaviour.Target.Size.x, imageTargetBehaviour.Target.Size.y) * 0.5f;
            // 因为扫描框的长宽可能不等（因为手机屏幕可能不是16:9，一次扫描 框。画布设置为宽度适应模式。），所以以长的边为准，缩放参考矩形。
            targetAnglePoint[0] = this.transform.parent.TransformPoint(new Vector3(-Size.x , 0, Size.y));
            targetAnglePoint[1] = this.transform.parent.TransformPoint(new Vector3(- Size.x, 0, - Size.y));
            targetAnglePoint[2] = this.transform.parent.TransformPoint(new Vector3( Size.x,  0, - Size.y));
            targetAnglePoint[3] = this.transform.parent.TransformPoint(new Vector3(Size.x,  0,  Size.y));
     
            if (!Check(targetAnglePoint))
            {
                this.gameObject.GetComponent<Renderer>().material.SetColor("_Color", red);
            }
            else
            {
                colorQuadTips.SetTips(ColorQuadTips.TIPS.OK);
                 this.gameObject.GetComponent<Renderer>().material.SetColor("_Color", green);
            }
        }
    }
    /// <summary>
    /// 检查 位置和面积 （传递的是 矩形）
    /// </summary>
    /// <param name="v"></param>
    /// <returns></returns>
    private bool Check(Vector3[] v) {
        if (camera == null || v == null || v.Length != 4) {
            return false;
        }

		Vector3[] viewPorts = new Vector3[4] ;
		//计算出视野的点利用矩阵
		for(var i=0;i<v.Length;i++){
			viewPorts[i] = camera.WorldToViewportPoint (v [i]);
		}
        // 检查面积
        acreage = CalculteArea(viewPorts);
        // In viewport units 1.0 is the whole screen; a quad from (0.25,0.25) to (0.75,0.75) has
        // area 0.25 and passes this test.
        if (acreage < 0.1f)
        {
            colorQuadTips.SetTips(ColorQuadTips.TIPS.Undersize);
            return false;
        }
        // 越界1  ，假设图片矩形是4个点. 而不是 三角形 0，1，2  , 1，2，3
        if (acreage > 2.3f)
        {
            // The upper limit is above 1.0, so a quad larger than the screen still passes until it
            // covers 2.3 screens.
            colorQuadTips.SetTips(ColorQuadTips.TIPS.Oversize);
            return false;
        }
        //  越界2并且 与中心偏离 ，假设图片矩形是4个点. 而不是 三角形 0，1，2  , 1，2，3
        if (!PointinArea(viewPorts, new Vector3(0.5f,0.5f), 1.5f))
        {
            // The screen centre (0.5, 0.5) is tested with barycentric bounds widened by 1.5, so it
            // may lie somewhat outside the quad's edges and still pass.
            colorQuadTips.SetTips(ColorQuadTips.TIPS.Deviate);
            return false;
        }
        return true;
    }
    // 计算 面积  
	 float CalculteArea(Vector3[] PArr){
		 float acreage = 0f;
		// Fans out from point 0: four points sum triangles (0,1,2) and (0,2,3), and fewer than
		// three points give 0.
		for(var i=1;i<PArr.Length-1;i++){
			acreage += CalculteTriangleArea( PArr[0], PArr[i], PArr[i+1]);
		}
		return acreage;

	}
	 float CalculteTriangleArea(Vector3 p1, Vector3 p2, Vector3 p3){
		float p1x = p1.x;
		float p2x = p2.x;
		float p3x = p3.x;
		float p1y = p1.y;
		float p2y = p2.y;
		float p3y = p3.y;
		// Shoelace formula on x and y only; viewport z (depth) is ignored, and Abs makes the
		// result independent of winding.
		float d = (p1x * (p2y - p3y) + p2x * (p3y - p1y) + p3x * (p1y - p2y)) / 2;
		return Math.Abs (d);
	}

    // 判断 图形上中心点是否在 图形里面
	 bool PointinArea(Vector3[] area, Vector3 P , float expand = 1.5f){
		for(var i=1;i<area.Length-1;i++){
			if (PointinTriangle (area [0], area [i],area[i+1], P , expand)) {
				return true;
			}
		}
		return false;
	}
    /// A = (1, 3)
    /// B = (3, 9)
    /// C = (6, 6)
    /// P = (3, 5)
    /// 
    /// v0 = (5, 3)
    /// v1 = (3, 1)
    /// v2 = (2, 3)
    ///
    /// dot00 = 34
    /// dot01 = 21
    /// dot02 = 22
    /// dot11 = 10
    /// dot12 = 9
    ///
    /// invDeno = 1 / (dot00 * dot11 - dot01 * dot01) = 1 / 19
    /// u = (dot11 * dot02 - dot01 * dot12) * invDeno = 11 / 19
    /// v = (dot00 * dot12 - dot01 * dot02) * invDeno = 1 / 19
    /// u + v = 12 / 19 <= 1
    /// </summary>
    /// <param name="A"></param>
    /// <param name="B"></param>
    /// <param name="C"></param>
    /// <param name="P"></param>
    /// <returns></returns>
    private bool PointinTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P ,float expand)
    {
        var v0 = C - A;
        var v1 = B - A;
        var v2 = P - A;

        var dot00 = Vector2.Dot(v0, v0);
        var dot01 = Vector2.Dot(v0, v1);
        var dot02 = Vector2.Dot(v0, v2);
        var dot11 = Vector2.Dot(v1, v1);
        var dot12 = Vector2.Dot(v1, v2);

        float invDeno = 1 / (dot00 * dot11 - dot01 * dot01);
        float u = (dot11 * dot02 - dot01 * dot12) * invDeno;
        // With expand 1.5, u and v must lie strictly between -0.25 and 1.25 and u + v may reach
        // 1.5. The documented case, with u = 11/19 and v = 1/19, passes.
        float min = 0.5f - 0.5f * expand;
        float max = 0.5f + 0.5f * expand;
        if (u <= min || u >= max)
        {
            return false;
        }
        float v = (dot00 * dot12 - dot01 * dot02) * invDeno;
        if (v <= min || v >= max)
        {
            return false;
        }
        return u + v <= expand;
    }
}
