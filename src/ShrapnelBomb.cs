/*
 * A bomb that, on trigger contact, scatters pooled fragments with random upward, rightward and
 * spinning forces, then runs the base bomb's trigger handling.
 */
using UnityEngine;

public class ShrapnelBomb : Bomb {

	[Header("Shrapnel Bomb Specific")]
	public int maxShrapnels;
	Bomb shrapnel;
	public GameObject shrapnelType;
	GameObject bomb;
	public Sprite[] shrapnelSprites;

	[Header("Shrapnel forces")]
	public float maxr;
	public float minr;
	public float maxu;
	public float minu;
	[HideInInspector]
	public float shrapnelPower;

	public override void Awake() {
		// The pool of 30 fragments is created before base.Awake runs.
		ObjectPool.AddPool(shrapnelType, 30);
		base.Awake();
	}

	public override void OnTriggerEnter2D(Collider2D other) {

		// Only the max forces and minr are scaled; minu is not. For example, maxu 200 at power 0.5
		// becomes 100, and with minu 150 the check below raises it to 150.
		float maxr = this.maxr*shrapnelPower;
		float minr = this.minr*shrapnelPower;
		float maxu = this.maxu*shrapnelPower;
		float x = this.transform.position.x;
		float y = this.transform.position.y + 0.3f;
		Vector2 pos = new Vector2(x, y);

		if(maxu < minu){
			maxu = minu;
		}

		for (int i = 0; i < maxShrapnels; i++) {
			
			bomb = ObjectPool.GetObject(shrapnelType, pos);
			shrapnel = (Bomb) bomb.GetComponent (typeof(Bomb));
			shrapnel.Owner = Owner;
			shrapnel.bombDamage = 50;
			// shrapnelSprites needs at least maxShrapnels entries.
			shrapnel.GetComponent<SpriteRenderer>().sprite = shrapnelSprites[i];
			shrapnel.GetComponent<Rigidbody2D>().AddForce(Vector2.up* Random.Range(Random.Range(minu-100,minu+100), maxu));
			shrapnel.GetComponent<Rigidbody2D>().AddForce(Vector2.right* Random.Range(minr, maxr));
			shrapnel.GetComponent<Rigidbody2D>().AddTorque(Random.Range(-100f, -300f));

			// Each fragment goes back to the pool after a delay of 5.
			ObjectPool.FreeObject(bomb, 5);
			
		}
		base.OnTriggerEnter2D(other);
	}
}
