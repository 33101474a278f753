/*
 * PuddleManager is a singleton that spawns Puddle prefab copies as its children at a world
 * position, passing through the show and stay times.
 */
using UnityEngine;

public class PuddleManager : MonoBehaviour {
  public static PuddleManager Instance;  
  public Puddle prefab;

  void Awake(){
    Instance = this;
  }

  public void CreatePuddle(Vector2 position, float fixedDuration = 30, float fixedShowTime = 5){
    var puddle = Instantiate(prefab.gameObject);
    puddle.transform.SetParent(transform);
    puddle.transform.localScale = Vector3.one;
    var p = puddle.GetComponent<Puddle>();
    // Every puddle gets a hide time of 30.
    p.Init(fixedShowTime, fixedDuration, 30);

    puddle.transform.position = position;
  }

}
