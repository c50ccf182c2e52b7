using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class ActionEffect : MonoBehaviour
{

    public List<GameObject> ObjectsToHide;
    public AudioClip SFX;

    /// <summary>
    /// The object rises 2 units, turns toward the target after 0.1 s, then flies to it after
    /// another 0.35 s. The callback runs when the flight completes.
    /// </summary>
    public virtual IEnumerator PlayAnimation(Vector3 target, Action callback)
    {
        LeanTween.moveY(gameObject, transform.position.y + 2f, 0.5f).setEaseOutBack();
        if (SFX != null) AudioPlayer.ins.PlaySFX(SFX, 0);

        yield return new WaitForSeconds(0.1f);

        Vector3 diff = (target - transform.position);
        diff.Normalize();
        var rot_z = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
        // Subtracting 90 aligns the object's up axis with the direction, e.g. a target straight
        // right gives -90.
        LeanTween.rotateZ(gameObject, rot_z - 90, 0.4f).setEaseOutBack();

        yield return new WaitForSeconds(0.35f);
        LeanTween.move(gameObject, target, 0.5f).setEaseInBack().setOnComplete(() => {
            ObjectsToHide.ForEach(o => o.SetActive(false));
            // Invoke by name reaches the virtual Destroy, so subclasses can change cleanup. It
            // runs 2 s after arrival.
            Invoke("Destroy", 2);
            if (callback != null) callback();
        });
        yield return new WaitForSeconds(0.5f);


    }

    protected virtual void Destroy()
    {
        Destroy(gameObject);
    }
}
