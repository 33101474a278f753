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
    // The fixedDuration and fixedShowTime parameters go unused; every puddle gets a show time of
    // 10, a stay of 60 and a hide time of 30.
    p.Init(10, 60, 30);

    puddle.transform.position = position;
  }

}
