/*
 * Plays menu sounds for a UI element. Start adds Select and Submit entries to the object's
 * EventTrigger, and these call the two handlers. Selecting always plays the select sound.
 * Submitting picks a sound from the object's name. When a Title instance exists, submit sounds
 * play only while it is interactable; with no Title, they always play.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class ButtonSounds : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Needs an EventTrigger on the same object; the two entries are added after any entries it
        // already has.
        var trigger=GetComponent<EventTrigger>();

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.Select;
        entry.callback.AddListener((data) => { OnSelectDelegate(data); });
        trigger.triggers.Add(entry);

        EventTrigger.Entry entry2 = new EventTrigger.Entry();
        entry2.eventID = EventTriggerType.Submit;
        entry2.callback.AddListener((data) => { OnSubmitDelegate(data); });
        trigger.triggers.Add(entry2);

    }
    public void OnSelectDelegate(BaseEventData data)
    {
        SoundEffects.Instance.MakeSound("select");
    }
    public void OnSubmitDelegate(BaseEventData data)
    {
         if(Title.Instance!=null)
         {
            if(Title.Instance.interactable)
            {
                // Names containing Slider, and Yes, play nothing on submit; Back, Quit and No play
                // back; every other name plays confirm.
                if(gameObject.name.Contains("Slider")||gameObject.name=="Yes")
                {

                }
                else if(gameObject.name=="Back"||gameObject.name=="Quit"||gameObject.name=="No")
                {
                    SoundEffects.Instance.MakeSound("back");
                }
               else
                {
                   SoundEffects.Instance.MakeSound("confirm");
                }
            }
         }
         else
         {
             // The same name rules apply when no Title exists, with no interactable check.
             if(gameObject.name.Contains("Slider")||gameObject.name=="Yes")
                {

                }
                else if(gameObject.name=="Back"||gameObject.name=="Quit"||gameObject.name=="No")
                {
                    SoundEffects.Instance.MakeSound("back");
                }
               else
                {
                   SoundEffects.Instance.MakeSound("confirm");
                }
         }

    }
}
