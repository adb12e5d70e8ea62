using UnityEngine;

/// <summary>
/// Skid smoke from the player's rear tire. Puffs live in world space, so they trail behind the bike,
/// rise, grow and fade; with emit off the last ones fade out.
/// </summary>
public sealed class RashTireSmoke : MonoBehaviour
{
    sealed class Puff { public Transform transform; public SpriteRenderer image; public Vector3 velocity; public float age; }
    const int Count = 14;
    // A puff every 0.05 s, each living 0.6 s.
    const float Interval = .05f, Life = .6f;
    readonly Puff[] puffs = new Puff[Count];
    Transform root;
    Sprite sprite;
    float emitTimer;
    int next;
    public void Initialize()
    {
        if (root) return;
        root = new GameObject("Tire smoke").transform;
        Texture2D texture = Resources.Load<Texture2D>("RoadRash3/Effects/smoke");
        // A puff starts about 0.8 units across.
        sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f), texture.width / .8f);
        for (int i = 0; i < Count; i++)
        {
            GameObject o = new GameObject("Smoke puff");
            o.transform.SetParent(root, false);
            SpriteRenderer image = o.AddComponent<SpriteRenderer>();
            image.sprite = sprite;
            o.SetActive(false);
            puffs[i] = new Puff { transform = o.transform, image = image, age = Life };
        }
    }
    /// <summary>
    /// The rear tire is 0.8 units behind the bike root; a lean pushes the puff out to the side the
    /// bike slides from.
    /// </summary>
    public void Step(float dt, bool emit, Transform rider, float speed, float lean = 0f)
    {
        if (!root) Initialize();
        dt = Mathf.Max(0, dt);
        emitTimer = emit && rider ? emitTimer + dt : 0;
        while (emit && rider && emitTimer >= Interval)
        {
            emitTimer -= Interval;
            Puff p = puffs[next]; next = (next + 1) % Count;
            p.age = 0;
            p.transform.position = rider.position - rider.forward * .8f - rider.right * lean * .35f + Vector3.up * .3f;
            // Puffs keep a little of the bike's speed and drift up.
            p.velocity = rider.forward * speed * .25f + Vector3.up * 1.2f + rider.right * lean * -.6f;
            p.transform.gameObject.SetActive(true);
        }
        foreach (Puff p in puffs)
        {
            if (p == null || p.age >= Life) continue;
            p.age += dt;
            if (p.age >= Life) { p.transform.gameObject.SetActive(false); continue; }
            float t = p.age / Life;
            p.transform.position += p.velocity * dt;
            p.transform.localScale = Vector3.one * (1 + t * 1.5f);
            p.image.color = new Color(1, 1, 1, 1 - t);
        }
    }
    public void ResetPuffs()
    {
        emitTimer = 0;
        foreach (Puff p in puffs) if (p != null) { p.age = Life; p.transform.gameObject.SetActive(false); }
    }
    void OnEnable() => Camera.onPreCull += Face;
    void OnDisable() => Camera.onPreCull -= Face;
    void Face(Camera camera)
    {
        foreach (Puff p in puffs) if (p != null && p.transform && p.transform.gameObject.activeSelf)
            p.transform.rotation = Quaternion.Euler(0, camera.transform.eulerAngles.y, 0);
    }
    void OnDestroy()
    {
        if (root) Destroy(root.gameObject);
        if (sprite) Destroy(sprite);
    }
}
