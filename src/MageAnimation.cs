/*
 * Switches the eye sprite between expressions, taking every sprite from the parent MageSetup found
 * in Start, so calls need Start to have run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MageAnimation: MonoBehaviour {

    public SpriteRenderer eyes;
    private MageSetup mage;
    public Sprite eyesSprite, eyesHurtSprite, eyesAngrySprite, eyesBlinkSprite;

	// Use this for initialization
	void Start () {
        mage = this.gameObject.GetComponentInParent<MageSetup>();
    }

    public IEnumerator EyeBlink()
    {
        // EyeBlink must be started as a coroutine: it pauses a random 0 to 1 s, shows the blink
        // sprite for 0.1 s, then restores normal eyes.
        float waitTime = UnityEngine.Random.Range(0.0f, 1.0f);
        yield return new WaitForSeconds(waitTime);
        eyes.sprite = mage.eyesBlinkSprite;
        yield return new WaitForSeconds(0.1f);
        eyes.sprite = mage.eyesSprite;
        yield return null;
    }

    public void MakeEyesAngry()
    {
        eyes.sprite = mage.eyesAngrySprite;
    }

    public void MakeEyesSad()
    {
        eyes.sprite = mage.eyesHurtSprite;
    }

    public void MakeEyesClosed()
    {
        eyes.sprite = mage.eyesBlinkSprite;
    }

    public void MakeEyesNormal()
    {
        eyes.sprite = mage.eyesSprite;
    }
    
}
