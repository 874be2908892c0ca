/*
 * Empty base class; UnitData derives from it.
 */
using UnityEngine;

public class EntityData {

}
