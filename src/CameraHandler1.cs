/*
 * Follows the player using a focus area, a box the player's collider can move inside without
 * moving the camera. Each LateUpdate pushes the FocusArea along when the collider crosses one of
 * its edges, and the size of the push becomes its velocity. Outside cutscenes, the camera centres
 * on the area plus verticalOffset and a look-ahead that eases toward lookAheadDstX in the
 * direction of the last push. The look-ahead steps are rounded to whole units, and parallax layers
 * are then moved to the camera's position. In cutscene mode the camera is not moved.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraHandler1 : MonoBehaviour
{
       public int maxY=50;
       public int minY=-50;
       public int maxX=200;
       public int minX;
       public float cameraspeed=4;
       public bool move=true;
       public float verticalOffset;
       public float lookAheadDstX;
       public float lookAheadDstY;
       public Vector2 focusAreaSize;
       public List<Transform> parallax;
       public bool cutscene;
       /// <summary>
       /// A struct held in a field; calling Update on the field changes the stored value itself,
       /// not a copy.
       /// </summary>
       FocusArea focusArea;

       Transform target;
       float currentLookAheadX;
       float targetLookAheadX;
       float lookAheadDirX;
       float currentLookAheadY;
       float targetLookAheadY;
       float lookAheadDirY;
       bool lookAheadStopped;

       // Start is called before the first frame update
       void Start()
       {
              target=GameFlow.Instance.player;
              // The area is built from the player's BoxCollider2D bounds, so the player must have
              // that component.
              focusArea = new FocusArea(target.GetComponent<BoxCollider2D>().bounds,focusAreaSize);
       }

       void LateUpdate()
       {
              focusArea.Update(target,target.GetComponent<BoxCollider2D>().bounds,maxY,minY,maxX,minX);

              if(!cutscene)
              {
                     Vector2 focusPosition=focusArea.centre+Vector2.up*verticalOffset;
                     if(focusArea.velocity.x!=0)
                     {
                            lookAheadDirX=Mathf.Sign(focusArea.velocity.x);
                            // The target moves only 1/cameraspeed of the way toward the full
                            // look-ahead on each push. With cameraspeed 4, lookAheadDstX 40 and a
                            // current value of 0, moving right gives a target of 10.
                            targetLookAheadX=currentLookAheadX+(lookAheadDirX*lookAheadDstX-currentLookAheadX)/cameraspeed;
                     }
                     // Rounding makes small steps vanish. With a gap of 10, deltaTime of 1/60 and
                     // speed 4, the step is 0.67, which rounds to 1. A gap of 7 gives 0.47, which
                     // rounds to 0, so the look-ahead stops short of its target.
                     currentLookAheadX+=RoundToNearestPixel((targetLookAheadX-currentLookAheadX)*Time.deltaTime*cameraspeed);
                     currentLookAheadY+=RoundToNearestPixel((targetLookAheadY-currentLookAheadY)*Time.deltaTime*cameraspeed);

                     focusPosition+=Vector2.right*currentLookAheadX+Vector2.up*currentLookAheadY;
                     transform.position=(Vector3)focusPosition;

                     foreach(Transform t in parallax)
                     {
                            t.GetComponent<Parallax>().Move(transform.localPosition.x,transform.localPosition.y);
                     }
              }
              else
              {
                     // In cutscene mode currentLookAheadX follows the held camera's offset from the
                     // focus area, so the camera eases on from where it was once cutscene is cleared.
                     currentLookAheadX =transform.position.x-focusArea.centre.x;
              }

              
       }
       private void OnDrawGizmos()
       {
              
              Gizmos.color = new Color(1, 0, 0, 0.5f);
              Gizmos.DrawCube((Vector3)focusArea.centre, focusAreaSize);
              
       }
       /// <summary>
       /// Multiplies by 1 and rounds, so the result is the nearest whole unit. Mathf.Round sends
       /// halves to the even neighbour, so 2.5 gives 2.
       /// </summary>
       public float RoundToNearestPixel(float unityUnits)
       {
              float valueInPixels=1;
              float result = unityUnits * valueInPixels;
              result = Mathf.Round(result);
              float finalResult = result * (1f / valueInPixels);
              return finalResult;
       }

       /// <summary>
       /// The box is size.x wide and centred on the collider horizontally. Its bottom sits on the
       /// collider's bottom, and it is size.y tall.
       /// </summary>
       struct FocusArea
       {
              public Vector2 centre;
              public Vector2 velocity;
              float left,right;
              float top,bottom;

              public FocusArea(Bounds targetBounds, Vector2 size)
              {
                     left=targetBounds.center.x-size.x/2;
                     right=targetBounds.center.x+size.x/2;
                     bottom=targetBounds.min.y;
                     top=targetBounds.min.y+size.y;
                     velocity=Vector2.zero;
                     centre=new Vector2((left+right)/2,(top+bottom)/2);
              }

              /// <summary>
              /// The area shifts only by how far the collider sticks out. If left is 0, right is 40
              /// and the collider's max.x is 45, the shift is 5 and the area becomes 5 to 45. When
              /// the player's local position is outside the max/min bounds, the shift on that axis
              /// is cancelled, so the area freezes there. Once the player is back inside, the next
              /// shift covers the whole gap at once.
              /// </summary>
              public void Update(Transform target,Bounds targetBounds,int maxY, int minY, int maxX, int minX)
              {
                     float shiftX=0;
                     float shiftY=0;
                     if(targetBounds.min.x<left)
                     {
                            shiftX=targetBounds.min.x-left;
                     }
                     else if(targetBounds.max.x>right)
                     {
                            shiftX=targetBounds.max.x-right;
                     }
                     if(target.localPosition.x>maxX)shiftX=0;
                     if(target.localPosition.x<minX)shiftX=0;

                     left+=shiftX;
                     right+=shiftX;

                     if(targetBounds.min.y<bottom)
                     {
                            shiftY=targetBounds.min.y-bottom;
                     }
                     else if(targetBounds.max.y>top)
                     {
                            shiftY=targetBounds.max.y-top;
                     }
                     if(target.localPosition.y>maxY)shiftY=0;
                     if(target.localPosition.y<minY)shiftY=0;
                     top+=shiftY;
                     bottom+=shiftY;
                     centre=new Vector2((left+right)/2,(top+bottom)/2);
                     // Velocity is this frame's shift in units, not a rate per second. It is zero
                     // whenever the collider stays inside the area.
                     velocity=new Vector2(shiftX,shiftY);
              }
       }
}
