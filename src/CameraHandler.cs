/*
 * Follows the player with a smoothed camera that leads in the direction of movement and stays
 * softly inside a box, then moves the parallax layers to match. Each LateUpdate measures how far
 * the player moved since the last frame and grows horizontal and vertical lead offsets from that.
 * While the player is grounded, the vertical lead eases back toward zero. The target is then
 * softly clamped to the min/max box, and the camera moves part of the way toward it. MakeDynamic
 * resets the lead, and SetFocusPosX sets it. With dynamic false, the camera aims at the player
 * directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;

public class CameraHandler : MonoBehaviour
{
    Transform p;
    public List<Transform> parallax;
    float startX;
    float startY;
    public int maxY=50;
    public int minY=-50;
    public int maxX=200;
    public int minX;
    int offset=40;
    float cameraspeed=6;
    public bool move=true;
    public bool dynamic=true;
    float focusposx;
    float focusposy;
    float focusposyreal;

    Vector3 lastplayerpos;
    public void MakeDynamic(){
        dynamic=true;
        focusposx=0;
        focusposy=0;
    }

    public void SetFocusPosX(float inp){
        focusposx=inp;
    }
    // Start is called before the first frame update
    void Start()
    {
        p=GameFlow.Instance.player;
        lastplayerpos=p.position;

        if(move)
        {
            Vector3 pos=p.localPosition;
            // Soft clamp: with maxX 200 and a target x of 300, x becomes 200 + sqrt(100)/10 = 201,
            // so past an edge the camera creeps only slightly.
            if(pos.x>maxX)pos.x=maxX+Mathf.Sqrt((pos.x-maxX))/10;
            if(pos.x<minX)pos.x=minX-Mathf.Sqrt(Mathf.Abs(pos.x-minX))/10;
            if(pos.y>maxY)pos.y=maxY+Mathf.Sqrt((pos.y-maxY))/10;
            if(pos.y<minY)pos.y=minY-Mathf.Sqrt(Mathf.Abs(pos.y-minY))/10;
            transform.localPosition=new Vector3(pos.x,pos.y,0);
        }
        
        startX=transform.localPosition.x;
        startY=transform.localPosition.y;
    }

    private void LateUpdate()
    {
        Vector3 diff=p.position-lastplayerpos;
        lastplayerpos=p.position;

        // The horizontal lead grows 150 units per second toward the movement direction, capped at
        // ±80. It keeps its value when the player stops.
        if(diff.x>0)focusposx=Mathf.Min(80,(focusposx+Time.deltaTime*150));
        if(diff.x<0)focusposx=Mathf.Max(-80,(focusposx-Time.deltaTime*150));
        // Moving up lifts a negative lead to at least 0 at once, then grows it up to 80 in
        // proportion to the distance moved. Falling can push the lead down to -160.
        if(diff.y>0)focusposy=Mathf.Min(80,Mathf.Max(0,(focusposy+diff.y*Time.deltaTime*40)));
        if(diff.y<0)focusposy=Mathf.Max(-160,(focusposy+diff.y*Time.deltaTime*40));

        if(p.GetComponent<Player>().isPlayerGrounded())
        {
            focusposy-=focusposy*Time.deltaTime*4;
        }
        // The lead is mapped piecewise: above -80 it is scaled by 0.2, and between -80 and -160 it
        // continues from -16 with slope 0.5. For example, -120 gives -16 + (-40)*0.5 = -36, and
        // anything at or below -160 gives -56.
        if(focusposy>-80)focusposyreal=focusposy*0.2f;
        else if(focusposy>-160)focusposyreal=-(0.2f*80)+(focusposy+80)*0.5f;
        else focusposyreal=-56;

        Vector3 pos=p.localPosition+new Vector3(focusposx,focusposyreal,0);
        if(!dynamic)pos=p.localPosition;
        if(pos.x>maxX)pos.x=maxX+Mathf.Sqrt((pos.x-maxX))/10;
        if(pos.x<minX)pos.x=minX-Mathf.Sqrt(Mathf.Abs(pos.x-minX))/10;
        if(pos.y>maxY)pos.y=maxY+Mathf.Sqrt((pos.y-maxY))/10;
        if(pos.y<minY)pos.y=minY-Mathf.Sqrt(Mathf.Abs(pos.y-minY))/10;
        
        if(move)
        {
            // Each frame closes deltaTime*6 of the remaining gap on each axis, which is a tenth of
            // it at 60 frames per second, so the camera eases in rather than snapping.
            transform.localPosition-=new Vector3((transform.localPosition.x-pos.x)*Time.deltaTime*cameraspeed,0,0);
            transform.localPosition-=new Vector3(0,(transform.localPosition.y-pos.y)*Time.deltaTime*cameraspeed,0);

            foreach(Transform t in parallax)
            {
                t.GetComponent<Parallax>().Move(transform.localPosition.x,transform.localPosition.y);
            }
        }
    }
    private void OnDrawGizmos()
    {
        if(p!=null)
        {

            Gizmos.color = new Color(1, 0, 0, 0.5f);
            Gizmos.DrawCube(p.position+new Vector3(focusposx,focusposyreal,0), new Vector2(30,30));
        }
    }
}
