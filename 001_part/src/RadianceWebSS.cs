/*
 * Special skill that moves a light web through a chain of random spots around the field centre and
 * back, damaging every enemy it touches. For a WanJiaQiu caster the unit itself is hidden and its
 * sprite carries the web. For any other caster a separate web ball is spawned above the unit and
 * moved instead, with a fixed, larger collider. Each hop picks a direction well around from the
 * current one, measured from a fixed midpoint, and a distance that shrinks until the landing spot
 * is clear of walls. HandleOnCollideWithUnit deals several SPD-based hits to enemies only, and
 * input stays off until the web has returned and a short delay has passed.
 */
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;
/// <summary>
/// Special skill for unit "Goo Goo Boy".
/// </summary>
public class RadianceWebSS : SpecialSkillBase
{
    public float BasePercentage;
    public int NumberOfHits;
    public float PercentGainPerLvl = 10f;
    public RadianceWebEntity RadiancePrefab;    
    public int NumberOfPositions = 7;

    private UnityRandom _random;       
    /// <summary>
    /// This is the fixed centre that all hop directions and landing distances are measured from;
    /// Init sets it.
    /// </summary>
    private Vector2 midpoint;    

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {   
        // The "#0.#%" format multiplies by 100, so a total of 0.5 prints as 50%.
        if (creepVersion)
            return "Summons a ball of energy that moves to " + NumberOfPositions.ToString() + " random positions around the field before returning to its original position, leaving behind a web of light that deal " + (BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of its SPD in damage " + NumberOfHits.ToString() + " times to all enemies hit.";
        else 
            return "This unit moves to " + NumberOfPositions.ToString() + " random positions around the field before returning to its original position, leaving behind a web of light that deal " + (BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of its SPD in damage " + NumberOfHits.ToString() + " times to all enemies hit.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
        ObjectPoolManager.CreatePool(RadiancePrefab.gameObject, 1, false);
        midpoint = new Vector2(540f, 800f);
    }

    public override void Activate()
    {
        base.Activate();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    private IEnumerator ActivateCoroutine()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        Vector3 origPos = _unitEntity.transform.position;
        float t = 0f;

        WanJiaQiu userUnit = _unitEntity as WanJiaQiu;
        if (userUnit)
        {
            // This flag stays set for the whole run and is cleared one frame after the unit is
            // restored.
            userUnit.IsFriendshipSkillActivated = true;
            // The sprite is detached before the unit's GameObject is disabled, so it stays visible
            // and can be tweened on its own.
            _unitEntity.SpriteParentTransform.parent = null;
            _unitEntity.gameObject.SetActive(false);

            Tween movementTween = null;

            GameObject go = ObjectPoolManager.InstantiateGO(RadiancePrefab.gameObject, userUnit.SpriteParentTransform.position + new Vector3(0f, 0f, 1f), Quaternion.identity);
            RadianceWebEntity radEntity = go.GetComponent<RadianceWebEntity>();

            // The trail prefab is picked by the unit's element index and fades over 2 s while
            // hopping.
            TrailRenderer trail = GameObject.Instantiate(radEntity.TrailPrefabs[(int)_unitEntity.AssignedUnitData.Elem], userUnit.SpriteParentTransform.position + new Vector3(0f, 0f, 0.01f), Quaternion.identity);
            trail.time = 2f;
            trail.transform.parent = radEntity.transform;

            // Parenting the web to the sprite makes it follow every tween of the sprite.
            radEntity.transform.parent = userUnit.SpriteParentTransform;
            radEntity.ParticleSys.gameObject.SetActive(false);
            (radEntity.collider as SphereCollider).radius = _unitEntity.Radius;
            // The collider is sized to the unit so the web hits what the moving unit's body would
            // hit.
            radEntity.OnCollideWithUnit += HandleOnCollideWithUnit;
           
            // Go to different places
            for (int i = 0; i < NumberOfPositions; ++i)
            {
                // Angles are taken from the sprite, which is what moves, not from the disabled
                // unit root.
                Vector2 vectorOfUnitFromMidpt = (Vector2)_unitEntity.SpriteParentTransform.position - midpoint;
                // Vector2.Angle is unsigned, from 0 to 180. Negating it when the point lies right
                // of the centre gives a signed angle in the same sense as the AngleAxis rotation
                // below, so a point straight right of the midpoint gives -90.
                float angleOfUnitFromMidpt = Vector2.Angle(vectorOfUnitFromMidpt, Vector2.up);
                if (vectorOfUnitFromMidpt.x > 0f)
                    angleOfUnitFromMidpt *= -1f;

                // Adding 110 to 160 degrees sends each hop across the field. From -90, a pick of
                // 130 gives 40 degrees, a direction up and to the left.
                float angleToTravel = (angleOfUnitFromMidpt + _random.Range(110f, 160f)) % 360f;
                Vector2 directionToTravel = Quaternion.AngleAxis(angleToTravel, Vector3.forward) * Vector3.up;

                bool isLandingSpotClear = true;
                // The distance range starts at 280 to 480 from the midpoint. Each try lowers the
                // top by 10, which pulls the spot inward.
                float maxRand = 280f + 200f;
                Vector3 landingPos;
                do
                {
                    maxRand -= 10f;
                    isLandingSpotClear = true;
                    landingPos = midpoint + directionToTravel * _random.Range(280f, maxRand);
                    // A spot is rejected if any collider within the probe radius belongs to a
                    // wall.
                    var detection = Physics.OverlapSphere(landingPos, (_unitEntity.Radius + _unitEntity.HalfHeight) / 2f);
                    for (int a = 0; a < detection.Length; ++a)
                    {
                        WallEntity wallEntity = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderWallEntity(detection[a]);
                        if (wallEntity == null) continue;
                        isLandingSpotClear = false;
                        break;
                    }
                } while (!isLandingSpotClear && maxRand > 280f);

                // A previous hop's tween that is still running is destroyed so two tweens never
                // drive the sprite at once.
                if (movementTween != null)
                    if (movementTween.state == TweenState.Running)
                        movementTween.destroy();
                movementTween = Go.to(_unitEntity.SpriteParentTransform, 0.7f, new TweenConfig().position(new Vector3(landingPos.x, landingPos.y, _unitEntity.transform.position.z), false).setEaseType(EaseType.QuartOut));

                // Each hop waits out the 0.7 s tween, counting one fixed step per yield.
                t = 0;
                while (t <= 0.7f)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }

            // The last hop's tween is stopped so it cannot fight the return tween back to the
            // start position.
            movementTween.destroy();
            Go.to(_unitEntity.SpriteParentTransform, 0.7f, new TweenConfig().position(origPos, false).setEaseType(EaseType.QuadOut));
            t = 0f;
            while (t <= 0.7f)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }            

            // The handler is unhooked before the unit is re-enabled, so the web stops dealing
            // damage once the run is over.
            radEntity.OnCollideWithUnit -= HandleOnCollideWithUnit;
            _unitEntity.gameObject.SetActive(true);
            // The sprite is put back under the unit so it follows the unit again.
            _unitEntity.SpriteParentTransform.parent = _unitEntity.transform;

            // The 0.55 s recycle delay matches the final wait before input returns.
            ObjectPoolManager.RecycleToPool(go, 0.55f);
            yield return null;
            userUnit.IsFriendshipSkillActivated = false;
        }
        else
        {
            // For any other caster the unit stays in place and the web ball starts one radius
            // above it.
            GameObject go = ObjectPoolManager.InstantiateGO(RadiancePrefab.gameObject, _unitEntity.SpriteParentTransform.position + new Vector3(0f, _unitEntity.Radius, -1f), Quaternion.identity);
            RadianceWebEntity radEntity = go.GetComponent<RadianceWebEntity>();
            TrailRenderer trail = GameObject.Instantiate(radEntity.TrailPrefabs[(int)_unitEntity.AssignedUnitData.Elem], radEntity.transform.position + new Vector3(0f, 0f, 0.01f), Quaternion.identity);
            trail.time = 2f;
            trail.transform.parent = radEntity.transform;

            (radEntity.collider as SphereCollider).radius = 100f;
            radEntity.OnCollideWithUnit += HandleOnCollideWithUnit;
            // The ball is held in place for 0.7 s before the first hop.
            t = 0f;
            while (t <= 0.7f)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }

            for (int i = 0; i < NumberOfPositions; ++i)
            {
                // Angles are measured from the ball, not the unit, because only the ball moves
                // here.
                Vector2 vectorOfUnitFromMidpt = (Vector2)radEntity.transform.position - midpoint;
                float angleOfUnitFromMidpt = Vector2.Angle(vectorOfUnitFromMidpt, Vector2.up);
                if (vectorOfUnitFromMidpt.x > 0f)
                    angleOfUnitFromMidpt *= -1f;

                float angleToTravel = (angleOfUnitFromMidpt + _random.Range(110f, 160f)) % 360f;
                Vector2 directionToTravel = Quaternion.AngleAxis(angleToTravel, Vector3.forward) * Vector3.up;

                bool isLandingSpotClear = true;
                float maxRand = 280f + 200f;
                Vector3 landingPos;
                do
                {
                    maxRand -= 10f;
                    isLandingSpotClear = true;
                    landingPos = midpoint + directionToTravel * _random.Range(280f, maxRand);
                    var detection = Physics.OverlapSphere(landingPos, 100f);
                    for (int a = 0; a < detection.Length; ++a)
                    {
                        WallEntity wallEntity = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderWallEntity(detection[a]);
                        if (wallEntity == null) continue;
                        isLandingSpotClear = false;
                        break;
                    }
                } while (!isLandingSpotClear && maxRand > 280f);

                Go.to(radEntity.transform, 0.7f, new TweenConfig().position(new Vector3(landingPos.x, landingPos.y, radEntity.transform.position.z), false).setEaseType(EaseType.QuadOut));
                t = 0f;
                while (t <= 0.7f)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }                

                yield return null;
            }

            // The trail is shortened before the return so it fades by the time the ball is
            // recycled 0.3 s later.
            trail.time = 0.3f;
            Go.to(radEntity.transform, 0.7f, new TweenConfig().position(origPos, false).setEaseType(EaseType.QuadOut));
            t = 0f;
            while (t <= 0.7f)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }
            
            radEntity.OnCollideWithUnit -= HandleOnCollideWithUnit;

            ObjectPoolManager.RecycleToPool(go, 0.3f);
        }

        // The skill is deactivated once the web is done, but input still waits the final 0.55 s
        // while the delayed recycles finish.
        Deactivate();

        t = 0f;
        while (t <= 0.55f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }

    private void HandleOnCollideWithUnit(UnitEntity unit)
    {        
        // Units on the caster's own team, including the caster, are ignored.
        if (unit.TeamIndex == _unitEntity.TeamIndex) return;

        for (int i = 0; i < NumberOfHits; ++i)
        {
            // Each hit lands at a random point within the target's radius around its centre. It
            // uses the same level-scaled SPD percentage as the description.
            DamageObject dmgObj = _unitEntity.CreateDamageObj(unit, (Vector2)unit.transform.position + _random.PointInACircle() * unit.Radius, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.SPD, (BasePercentage + PercentGainPerLvl * (_skillLvl - 1)), _unitEntity), DamageType.SS);
            _unitEntity.DealDamageToTargetInDmgObj(dmgObj);
        }
    }
}
