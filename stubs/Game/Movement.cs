// Stand-in for ROUNDS (host game): input, velocity, gravity, jump, walking and the ground.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class GeneralInput : MonoBehaviour
{
    // The device: what the host holds down this frame. Update turns it into the frame's input.
    public bool holdShoot, holdJump, holdShield;
    public Vector3 holdDirection, holdAim;

    public Vector3 direction;
    public Vector3 aimDirection;
    public Vector3 lastAimDirection = Vector3.right;
    public bool shootWasPressed, shootIsPressed, shootWasReleased;
    public bool jumpWasPressed, jumpIsPressed;
    public bool shieldWasPressed;
    public bool stunnedInput;
    CharacterData data;
    bool lastShoot, lastJump, lastShield;

    void Awake() { data = GetComponent<CharacterData>(); }

    public void ResetInput()
    {
        direction = Vector3.zero; aimDirection = Vector3.zero;
        shootWasPressed = shootIsPressed = shootWasReleased = false;
        jumpWasPressed = jumpIsPressed = shieldWasPressed = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update()
    {
        ResetInput();
        bool shoot = holdShoot, jump = holdJump, shield = holdShield;
        if (!stunnedInput && !data.isStunned)
        {
            direction = holdDirection;
            aimDirection = holdAim.normalized;
            shootIsPressed = shoot; shootWasPressed = shoot && !lastShoot; shootWasReleased = !shoot && lastShoot;
            jumpIsPressed = jump; jumpWasPressed = jump && !lastJump;
            shieldWasPressed = shield && !lastShield;
        }
        lastShoot = shoot; lastJump = jump; lastShield = shield;
        if (aimDirection != Vector3.zero) lastAimDirection = aimDirection;
    }
}

public class PlayerVelocity : MonoBehaviour
{
    internal Vector2 velocity;
    public float mass = 100f;
    internal bool simulated = true;
    internal bool isKinematic;
    CharacterData data;

    void Awake() { data = GetComponent<CharacterData>(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FixedUpdate()
    {
        if (!simulated || isKinematic) return;
        float dt = TimeHandler.fixedDeltaTime;
        velocity.x -= velocity.x * Mathf.Clamp01(5f * dt);
        transform.position += (Vector3)(velocity * dt);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddForce(Vector2 force, ForceMode2D forceMode)
    {
        if (forceMode == ForceMode2D.Force) force *= TimeHandler.fixedDeltaTime;
        velocity += force / mass;
    }

}

public class Gravity : MonoBehaviour
{
    const float GravityForce = 40f;
    CharacterData data;

    void Awake() { data = GetComponent<CharacterData>(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void FixedUpdate()
    {
        if (data.isGrounded) return;
        data.playerVel.AddForce(Vector2.down * GravityForce * data.playerVel.mass, ForceMode2D.Force);
    }
}

public class PlayerJump : MonoBehaviour
{
    public Action JumpAction;
    const float UpForce = 20f;
    CharacterData data;

    void Awake() { data = GetComponent<CharacterData>(); }

    void Update()
    {
        if (data.input.jumpWasPressed && data.isPlaying && !data.dead) Jump();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Jump(bool forceJump = false, float multiplier = 1f)
    {
        if (!forceJump && (data.sinceJump < 0.1f || data.currentJumps <= 0)) return;
        if (!forceJump) data.currentJumps--;
        data.sinceJump = 0f;
        data.isGrounded = false;
        data.playerVel.velocity.y = 0f;
        data.playerVel.AddForce(Vector2.up * UpForce * multiplier * data.playerVel.mass, ForceMode2D.Impulse);
        JumpAction?.Invoke();
    }
}

public class PlayerMovement : MonoBehaviour
{
    const float Force = 45f;
    CharacterData data;

    void Awake() { data = GetComponent<CharacterData>(); }

    void FixedUpdate()
    {
        if (!data.isPlaying || data.dead || data.isStunned) return;
        Move(data.input.direction);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Move(Vector2 direction)
    {
        float f = direction.x * Force * data.stats.movementSpeed * (1f - data.stats.slow);
        data.playerVel.AddForce(new Vector2(f * data.playerVel.mass, 0f), ForceMode2D.Force);
    }
}

// The ground: the tops of the current map's solid colliders (without a map, the floor at y = 0) hold the player's feet and give back the jumps.
public class PlayerCollision : MonoBehaviour
{
    internal const float Floor = 0f;
    public LayerMask mask = Physics2D.DefaultRaycastLayers;
    Vector2 lastPos;
    int ignoreWallFor;
    CharacterData data;

    void Awake() { data = GetComponent<CharacterData>(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void FixedUpdate()
    {
        if (ignoreWallFor > 0) { ignoreWallFor--; lastPos = transform.position; return; }
        var pos = (Vector2)transform.position;
        var vel = data.playerVel;
        float half = 0.5f * transform.localScale.y, feet = Ground(pos.x, Mathf.Max(pos.y, lastPos.y) - half) + half;
        if (pos.y <= feet && vel.velocity.y <= 0f)
        {
            transform.position = new Vector3(pos.x, feet, transform.position.z);
            vel.velocity.y = 0f;
            if (!data.isGrounded) { data.isGrounded = true; data.currentJumps = data.jumps; }
            data.sinceGrounded = 0f;
        }
        else if (pos.y > feet + 0.01f) data.isGrounded = false;
        lastPos = transform.position;
    }

    // The highest top under x that the feet were on or above; the floor without a map.
    static float Ground(float x, float feetY)
    {
        // With a map but no piece under x, top stays negative infinity, so the feet are never
        // reached and the player keeps falling.
        var solids = Map.Solids();
        if (solids == null) return Floor;
        float top = float.NegativeInfinity;
        foreach (var c in solids)
        {
            var b = c.bounds;
            if (x >= b.min.x && x <= b.max.x && b.max.y <= feetY + 0.05f) top = Mathf.Max(top, b.max.y);
        }
        return top;
    }

    public void IgnoreWallForFrames(int frames) { ignoreWallFor = frames; }
}
