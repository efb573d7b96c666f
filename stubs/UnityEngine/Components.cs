// Stand-in for the Unity engine, not the engine: animation, sprites, sound and the UI Text, kept as plain state.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        private Dictionary<string, (float length, string show, string call)> clips = new Dictionary<string, (float, string, string)>();

        // Not Unity API: the host's clip for a trigger, with the child that it shows while it plays and the function
        // that it calls on its object at its end (an animation event).
        public void AddClip(string trigger, float length, string show = null, string call = null) => clips[trigger] = (length, show, call);

        public void SetBool(string name, bool value) => parameters[name] = value;

        public void SetTrigger(string name)
        {
            parameters[name] = true;
            if (clips.TryGetValue(name, out var clip)) Engine.StartCoroutine(gameObject, Play(clip.length, transform.Find(clip.show ?? "")?.gameObject, clip.call));
        }

        private IEnumerator Play(float length, GameObject shown, string call)
        {
            shown?.SetActive(true);
            yield return new WaitForSeconds(length);
            shown?.SetActive(false);
            if (call != null) gameObject.SendMessage(call);
        }

        internal override Component Clone()
        {
            Animator copy = (Animator)base.Clone();
            copy.parameters = new Dictionary<string, bool>(parameters);
            return copy;
        }
    }

    public class SpriteRenderer : Behaviour
    {
        public bool flipX, flipY;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public void Play() { }
        public void Stop() { }
        public void PlayOneShot(AudioClip clip) { }
    }
}

namespace UnityEngine.UI
{
    // Each new text is printed as a line, [game time] name: text; the HUD is seen that way here.
    public class Text : Behaviour
    {
        private string value;

        public string text
        {
            get => value;
            set
            {
                if (value != this.value) Console.WriteLine(FormattableString.Invariant($"[{Time.time:0.00}] {gameObject.name}: {value}"));
                this.value = value;
            }
        }
    }
}
