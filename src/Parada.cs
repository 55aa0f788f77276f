/*
 * Builds one exhibition stop beside a path and animates its turntable. Armar must run first: it
 * places the stop from catalog data, lays the floor, marker and sign, then picks one of six
 * layouts by stop type. Each layout creates pieces through Nueva and reading stands through Atril.
 * Pieces are numbered in creation order, and inspection and rotation code later checks that index.
 * Only the pedestal and platter layouts create the rotating transform; Update then spins it or
 * eases it toward the viewer, and on the platter it keeps the single shared label on the piece
 * facing the visitor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Paseo
{
	public class Parada : MonoBehaviour
	{
		public ParadaDatos Datos { get; private set; }
		public int Numero { get; private set; }
		public float Distancia { get; private set; }
		public Vector3 Punto { get; private set; }
		public Vector3 Centro { get; private set; }
		public float Radio { get; private set; }
		public Color Color { get; private set; }
		/// <summary>
		/// Reads Datos, so it is only valid after Armar has run.
		/// </summary>
		public bool EsPlato => Datos.tipo == "plato";

		/// <summary>
		/// Filled in creation order by Nueva, so a piece's position in this list becomes its
		/// Indice.
		/// </summary>
		public readonly List<Pieza> Piezas = new List<Pieza>();

		/// <summary>
		/// Path direction and left vector at the stop's path distance; every layout offsets from
		/// Punto along these two.
		/// </summary>
		Vector3 dir, izq;
		Materiales mat;
		Dictionary<string, TexturasPieza> texturas;
		/// <summary>
		/// Seeded from the stop number in Armar, so the random forest layout and tree ring come out
		/// the same on every run.
		/// </summary>
		System.Random azar;

		/// <summary>
		/// Must be called once before Update or any inspection call, because it is what sets the
		/// state they read.
		/// </summary>
		public void Armar(ParadaDatos d, int numero, Camino camino,
			Dictionary<string, TexturasPieza> tex, Materiales materiales, Texture2D cartel, Texture2D baldosa)
		{
			Datos = d;
			Numero = numero;
			mat = materiales;
			texturas = tex;
			azar = new System.Random(numero * 7919);
			Color = Archivos.ColorHex(d.color, UnityEngine.Color.white);
			// The node index is clamped into the catalog path, so an out-of-range value snaps to
			// the first or last node instead of throwing.
			var nudo = Arranque.Catalogo.camino[Mathf.Clamp(d.nudo, 0, Arranque.Catalogo.camino.Length - 1)];
			// Only the node's horizontal position is used; its y is dropped before the nearest
			// path distance is found.
			Distancia = camino.DistanciaMasCercana(new Vector3(nudo.x, 0f, nudo.z));
			Punto = camino.Posicion(Distancia);
			dir = camino.Direccion(Distancia);
			izq = camino.Izquierda(Distancia);
			// Sideways offset of the display centre: 8.5 left for a forest, 7 for most types, and
			// 0 for banners, which stand on both sides of the path.
			float lado = d.tipo == "bosque" ? 8.5f : d.tipo == "estandartes" ? 0f : 7f;
			Radio = d.tipo == "bosque" ? 7.5f : 6.6f;
			Centro = Punto + izq * lado;
			// Banners lay their own slab and the forest lays a smaller disc of its own, so both
			// skip the shared plaza.
			if (d.tipo != "estandartes" && d.tipo != "bosque")
			{
				Piso(Centro, Radio, baldosa);
			}
			Marca();
			Cartel(cartel);
			switch (d.tipo)
			{
				case "estandartes": Estandartes(baldosa); break;
				case "pedestal": Pedestal(); break;
				case "cuadros": Cuadros(); break;
				case "bosque": Bosque(baldosa); break;
				case "plato": Plato(); break;
				// Any unrecognised type falls back to the clothesline layout.
				default: Tendedero(); break;
			}
			// Runs after the layout so every created piece gets its back reference and its index;
			// index 0 is the turntable piece on a pedestal.
			for (int k = 0; k < Piezas.Count; k++)
			{
				Piezas[k].Parada = this;
				Piezas[k].Indice = k;
			}
		}

		void Piso(Vector3 centro, float radio, Texture2D baldosa)
		{
			// The rim is 0.18 wider and sits 0.015 lower than the plaza, so it shows only as a
			// ring around its edge.
			var borde = Formas.Objeto("borde", transform, Malla.Disco(radio + 0.18f, 2f, 64), mat.Color(Color.Lerp(Color, Formas.Tinta, 0.35f), 0.1f));
			borde.transform.position = centro + Vector3.up * 0.045f;
			var plaza = Formas.Objeto("plaza", transform, Malla.Disco(radio, 2f, 64), mat.Repetida(baldosa, Formas.Aclarar(Color, 0.45f), 0.1f));
			plaza.transform.position = centro + Vector3.up * 0.06f;
			Pisable(plaza);
		}

		/// <summary>
		/// Assumes the object already has a MeshFilter. It adds a collider from the same mesh and
		/// marks the area for navigation baking, so visitors can walk on it.
		/// </summary>
		public static void Pisable(GameObject piso)
		{
			piso.AddComponent<MeshCollider>().sharedMesh = piso.GetComponent<MeshFilter>().sharedMesh;
			var modificador = piso.AddComponent<Unity.AI.Navigation.NavMeshModifier>();
			modificador.overrideArea = true;
			modificador.area = Mundo.AreaCamino;
		}

		void Marca()
		{
			var anillo = Formas.Objeto("marca", transform, Malla.Disco(0.42f, 1f, 40), mat.Color(Formas.Rojo, 0.3f));
			anillo.transform.position = Punto + Vector3.up * 0.075f;
		}

		void Cartel(Texture2D tex)
		{
			// Stands 5 back along the path and 2.4 to the left, turned toward a point further back
			// and to the right.
			var pos = Punto - dir * 5f + izq * 2.4f;
			var raiz = new GameObject("cartel").transform;
			raiz.SetParent(transform, false);
			raiz.position = pos;
			raiz.rotation = Formas.MirandoA(pos, pos - dir * 10f - izq * 4f);
			var mad = mat.Color(Formas.Tinta, 0.3f);
			Formas.Cubo(raiz, new Vector3(-0.7f, 1.05f, 0.03f), new Vector3(0.07f, 2.1f, 0.07f), mad);
			Formas.Cubo(raiz, new Vector3(0.7f, 1.05f, 0.03f), new Vector3(0.07f, 2.1f, 0.07f), mad);
			Formas.Cubo(raiz, new Vector3(0f, 1.62f, 0.03f), new Vector3(1.66f, 0.86f, 0.05f), mad, false);
			var frente = Formas.Objeto("frente", raiz, Malla.Plano(1.6f, 0.8f, 0.5f, 0.5f), mat.Textura(tex, false, 0.25f));
			frente.transform.localPosition = new Vector3(0f, 1.62f, 0f);
		}

		// Atril lateral: barra al suelo y placa inclinada con la cartela. Devuelve su pivote.
		Transform Atril(Pieza p, Vector3 posSuelo, Vector3 lector, float escala = 1f, Texture2D cartela = null)
		{
			// Either a piece or an explicit label texture must be passed; with neither, the
			// texture lookup has no id to use.
			var atril = new GameObject("atril-" + (p != null ? p.Datos.id : "compartido")).transform;
			atril.SetParent(transform, false);
			atril.position = posSuelo;
			atril.rotation = Formas.MirandoA(posSuelo, lector);
			var mad = mat.Color(new Color(0.2f, 0.19f, 0.21f), 0.35f);
			float alto = 0.92f;
			Formas.Cubo(atril, new Vector3(0f, alto * 0.5f, 0f), new Vector3(0.06f, alto, 0.06f), mad);
			Formas.Cubo(atril, new Vector3(0f, 0.015f, 0f), new Vector3(0.32f, 0.03f, 0.32f), mad, false);
			var placa = new GameObject("placa").transform;
			placa.SetParent(atril, false);
			placa.localPosition = new Vector3(0f, alto + 0.08f, 0f);
			placa.localRotation = Quaternion.Euler(50f, 0f, 0f);
			placa.localScale = Vector3.one * escala;
			Formas.Cubo(placa, new Vector3(0f, 0f, 0.013f), new Vector3(0.5f, 0.31f, 0.025f), mad, false);
			// An explicit label texture wins over the piece's own label.
			var material = mat.Textura(cartela != null ? cartela : texturas[p.Datos.id].cartela, true, 0.15f);
			var plano = Formas.Objeto("cartela", placa, Malla.Plano(0.46f, 0.27f, 0.5f, 0.5f), material);
			plano.transform.localPosition = new Vector3(0f, 0f, -0.001f);
			// A piece stand gives the piece its reading point, 0.8 from the stand's base toward
			// the reader on the ground plane.
			if (p != null)
			{
				p.Atril = atril;
				var hacia = lector - posSuelo;
				hacia.y = 0f;
				p.PuntoDeLectura = posSuelo + hacia.normalized * 0.8f;
			}
			else
			{
				// A stand with no piece is the shared one, whose material Update retextures.
				cartelaCompartida = material;
			}
			return atril;
		}

		/// <summary>
		/// Sets the world pose after creation and appends to Piezas, which fixes the piece's later
		/// index.
		/// </summary>
		Pieza Nueva(PiezaDatos d, Estilo estilo, float alto, float espesor, Transform padre,
			Vector3 pos, Quaternion rot, bool cuelga = false)
		{
			var pieza = Pieza.Crear(d, texturas[d.id], estilo, alto, espesor, cuelga, padre, mat);
			pieza.transform.position = pos;
			pieza.transform.rotation = rot;
			Piezas.Add(pieza);
			return pieza;
		}

		// 1. Estandartes a ambos lados de la avenida pisable.
		void Estandartes(Texture2D baldosa)
		{
			var losa = Formas.Objeto("avenida", transform, Malla.Losa(8.6f, 17f, 2f, 30f), mat.Repetida(baldosa, Formas.Aclarar(Color, 0.5f), 0.1f));
			losa.transform.position = Punto + Vector3.up * 0.045f;
			losa.transform.rotation = Quaternion.LookRotation(dir);
			Pisable(losa);
			var hierro = mat.Color(new Color(0.16f, 0.16f, 0.18f), 0.6f);
			var oro = mat.Color(new Color(0.85f, 0.66f, 0.25f), 0.7f);
			// Piece i goes to pair i/2: pair 0 stands at the stop point, pair 1 stands 5.5 ahead,
			// and later pairs stand 5.5 behind. Even indices go 3.3 left, odd ones go 3.3 right.
			// For example, i = 3 gives 5.5 ahead and 3.3 right.
			for (int i = 0; i < Datos.piezas.Length; i++)
			{
				int par = i / 2;
				float tSag = par == 0 ? 0f : par == 1 ? 5.5f : -5.5f;
				float lado = i % 2 == 0 ? 1f : -1f;
				var centro = Punto + dir * tSag + izq * lado * 3.3f;
				var adelante = Punto + dir * (tSag - 3f);
				var hacia = Formas.MirandoA(centro, adelante);
				Formas.Cilindro(transform, centro, 0.055f, 3.75f, hierro);
				Formas.Primitiva(PrimitiveType.Sphere, transform, centro + Vector3.up * 3.81f, Vector3.one * 0.13f, oro, false);
				Formas.Cubo(transform, centro + hacia * new Vector3(0.55f, 0f, 0f) + Vector3.up * 3.48f,
					new Vector3(1.18f, 0.05f, 0.05f), hierro, false, hacia);
				var colgado = centro + hacia * new Vector3(0.56f, 0f, 0f) + Vector3.up * 3.45f;
				var pieza = Nueva(Datos.piezas[i], Estilo.Estandarte, 1.5f, 0.02f, transform, colgado, hacia);
				if (Sonido.Instancia != null) Sonido.Instancia.Flamear(pieza.transform);
				// Atril por detrás y a un lado del mástil.
				var aMirar = hacia * Vector3.back;
				var posAtril = centro + aMirar * 1.0f + hacia * Vector3.right * 1.05f;
				// Piezas[i] is the piece just created, since this loop adds exactly one piece per
				// pass.
				Atril(Piezas[i], posAtril, posAtril + aMirar * 2f);
			}
		}

		// 2. Una pieza sobre un pedestal giratorio, que se vuelve de cara al lector cuando se mira.
		void Pedestal()
		{
			var marmol = mat.Color(new Color(0.92f, 0.91f, 0.89f), 0.15f);
			var pie = Centro - izq * 3f;
			Formas.Cilindro(transform, pie, 0.6f, 0.9f, marmol);
			Formas.Cilindro(transform, pie + Vector3.up * 0.9f, 0.66f, 0.04f, mat.Color(Formas.Tinta, 0.4f), false);
			// The turntable pivots at the top of the column, 0.94 up, and only the first piece is
			// parented to it.
			giratorio = new GameObject("giratorio").transform;
			giratorio.SetParent(transform, false);
			centroGiro = pie + Vector3.up * 0.94f;
			giratorio.position = centroGiro;
			// The yaw facing the stop point; Update and PoseDeInspeccion return the turntable to
			// it while piece 0 is in focus.
			yawFrente = Formas.MirandoA(pie, Punto).eulerAngles.y;
			yawGiro = yawFrente;
			// Free spin in degrees per second.
			giroLibre = 14f;
			giratorio.rotation = Quaternion.Euler(0f, yawGiro, 0f);
			var firma = Nueva(Datos.piezas[0], Estilo.Cuerpo, 1.75f, 0.16f, giratorio, centroGiro, giratorio.rotation);
			var hacia0 = (Punto - pie).normalized;
			var lado = Vector3.Cross(Vector3.up, hacia0);
			Atril(firma, pie + hacia0 * 1.5f - lado * 1.1f, Punto);
			// Las láminas, en abanico detrás del pedestal, sobre bloques de mármol.
			int n = Datos.piezas.Length - 1;
			var haciaPedestal = Centro - izq * 1.5f;
			for (int i = 0; i < n; i++)
			{
				// Spreads the remaining pieces evenly over 168 degrees around Centro. With 3
				// pieces the angles are -84, 0 and 84; a single piece sits at 0, which avoids
				// dividing by zero.
				float a = n == 1 ? 0f : -84f + i * 168f / (n - 1);
				var pos = Centro + Quaternion.Euler(0f, a, 0f) * (izq * 4.3f);
				var al = Formas.MirandoA(pos, haciaPedestal);
				Formas.Cubo(transform, pos + Vector3.up * 0.3f, new Vector3(0.5f, 0.6f, 0.32f), marmol, true, al);
				var lamina = Nueva(Datos.piezas[i + 1], Estilo.Lamina, 0.78f, 0.03f, transform,
					pos + Vector3.up * 0.6f, Formas.MirandoA(pos, haciaPedestal));
				var haciaPos = (haciaPedestal - pos).normalized;
				Atril(lamina, pos + haciaPos * 0.95f + Vector3.Cross(Vector3.up, haciaPos) * 0.42f, haciaPedestal);
			}
		}

		// 3. Láminas sobre caballetes.
		void Cuadros()
		{
			var madera = mat.Color(new Color(0.55f, 0.4f, 0.26f), 0.25f);
			int n = Datos.piezas.Length;
			var haciaGrupo = Centro - izq * 1.2f;
			for (int i = 0; i < n; i++)
			{
				// Same even spread as the pedestal fan, but over 120 degrees at radius 3.4.
				float a = n == 1 ? 0f : -60f + i * 120f / (n - 1);
				var pos = Centro + Quaternion.Euler(0f, a, 0f) * (izq * 3.4f);
				var al = Formas.MirandoA(pos, haciaGrupo);
				var raiz = new GameObject("caballete").transform;
				raiz.SetParent(transform, false);
				raiz.position = pos;
				raiz.rotation = al;
				Formas.Cubo(raiz, new Vector3(-0.33f, 0.98f, 0.04f), new Vector3(0.045f, 1.98f, 0.045f), madera,
					true, Quaternion.Euler(8f, 0f, -4f));
				Formas.Cubo(raiz, new Vector3(0.33f, 0.98f, 0.04f), new Vector3(0.045f, 1.98f, 0.045f), madera,
					true, Quaternion.Euler(8f, 0f, 4f));
				Formas.Cubo(raiz, new Vector3(0f, 0.85f, 0.42f), new Vector3(0.045f, 1.8f, 0.045f), madera,
					true, Quaternion.Euler(-22f, 0f, 0f));
				Formas.Cubo(raiz, new Vector3(0f, 0.84f, -0.05f), new Vector3(0.92f, 0.04f, 0.13f), madera, false);
				// Placed 0.86 up and tilted 8 degrees so the sheet leans on the easel like its
				// front legs.
				var lamina = Nueva(Datos.piezas[i], Estilo.Cuadro, 0.78f, 0.004f, transform,
					pos + Vector3.up * 0.86f + al * new Vector3(0f, 0f, -0.04f), al * Quaternion.Euler(8f, 0f, 0f));
				var haciaPos = (haciaGrupo - pos).normalized;
				Atril(lamina, pos + haciaPos * 1.15f + Vector3.Cross(Vector3.up, haciaPos) * 0.8f, haciaGrupo);
			}
		}

		// 4. Piezas repartidas al azar por un claro rodeado de árboles.
		void Bosque(Texture2D baldosa)
		{
			Piso(Punto + izq * 2.6f, 1.9f, baldosa);
			var puestos = new List<Vector3>();
			// Sampling stops after 2000 tries even if fewer spots than pieces were found; pieces
			// past the last spot are then not placed.
			for (int k = 0; k < 2000 && puestos.Count < Datos.piezas.Length; k++)
			{
				float ang = (float)(azar.NextDouble() * Math.PI * 2.0);
				// The square root spreads samples evenly over the disc's area instead of bunching
				// them near the centre.
				float r = Mathf.Sqrt((float)azar.NextDouble()) * 6.6f;
				var p = Centro + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * r;
				// Rejects spots within 4 of the stop point or within 3 of the path.
				if (Vector3.Distance(p, Punto) < 4f || Arranque.Camino.DistanciaAlCamino(p) < 3f) continue;
				bool libre = true;
				// A spot must be at least 2.8 from every spot already accepted.
				foreach (var q in puestos) libre &= Vector3.Distance(q, p) >= 2.8f;
				if (libre) puestos.Add(p);
			}
			// De la más cercana a la más lejana.
			puestos.Sort((a, b) => Vector3.Distance(a, Punto).CompareTo(Vector3.Distance(b, Punto)));
			var madera = mat.Color(new Color(0.24f, 0.24f, 0.26f), 0.3f);
			// After sorting, the first pieces in the data get the spots nearest the stop point.
			for (int i = 0; i < puestos.Count; i++)
			{
				var obra = Datos.piezas[i];
				float alto = obra.clase == "sticker" ? 2.1f : 1.45f;
				var p = puestos[i];
				// Faces the stop point with up to 20 degrees of random turn either way.
				var rot = Formas.MirandoA(p, Punto) * Quaternion.Euler(0f, (float)(azar.NextDouble() * 40.0 - 20.0), 0f);
				var pieza = Nueva(obra, Estilo.Cuerpo, alto, alto * 0.13f, transform, p + Vector3.up * 0.1f, rot);
				// Cada pieza sobre su peana.
				Formas.Cubo(transform, p + Vector3.up * 0.05f, new Vector3(pieza.Ancho * 0.7f, 0.1f, alto * 0.13f + 0.3f), madera, true, rot);
				// El atril queda delante y a un lado de la pieza.
				var aFrente = rot * Vector3.back;
				var lado = rot * Vector3.right;
				var posAtril = p + aFrente * 1.1f + lado * (pieza.Ancho * 0.5f + 0.35f);
				Atril(pieza, posAtril, posAtril + aFrente * 2f);
			}
			Mundo.ArbolesAlrededor(transform, Centro, 7.5f, 11f, 14, izq, mat, azar);
		}

		// 5. Plato giratorio con varias piezas. radioPlato: distancia al eje a la que muestran.
		float radioPlato;

		void Plato()
		{
			var pie = Centro - izq * 2.2f;
			// Horizontal unit direction from the turntable toward the stop point; all the platter
			// math measures facing against it.
			frente = Punto - pie;
			frente.y = 0f;
			frente.Normalize();
			radioPlato = 1.55f;
			centroGiro = pie + Vector3.up * 0.82f;
			Formas.Cilindro(transform, pie, 0.45f, 0.82f, mat.Color(new Color(0.22f, 0.21f, 0.24f), 0.4f));
			giratorio = new GameObject("giratorio").transform;
			giratorio.SetParent(transform, false);
			giratorio.position = centroGiro;
			Formas.Cilindro(giratorio, Vector3.zero, 2.05f, 0.08f, mat.Color(new Color(0.97f, 0.96f, 0.94f), 0.5f));
			Formas.Cilindro(giratorio, Vector3.zero, 0.95f, 0.085f, mat.Color(Color, 0.4f), false);
			giroLibre = 10f;
			int n = Datos.piezas.Length;
			for (int i = 0; i < n; i++)
			{
				// Pieces are evenly spaced around the rim; with 4 pieces they sit at 0, 90, 180
				// and 270 degrees.
				float a = i * 360f / n;
				var dirG = Quaternion.Euler(0f, a, 0f) * Vector3.forward;
				var lamina = Nueva(Datos.piezas[i], Estilo.Lamina, 0.72f, 0.045f, giratorio, Vector3.zero, Quaternion.identity);
				lamina.transform.localPosition = dirG * radioPlato + Vector3.up * 0.08f;
				lamina.transform.localRotation = Quaternion.LookRotation(-dirG);
			}
			var lado = Vector3.Cross(Vector3.up, frente);
			var pos = pie + frente * 2.5f + lado * 1.9f;
			// One stand, with no piece, serves the whole platter; it starts with the first piece's
			// label, and Update swaps it later.
			Atril(null, pos, pos + frente * 2f, cartela: texturas[Datos.piezas[0].id].cartela);
			// Every platter piece shares the same reading point, in front of the shared stand.
			foreach (var p in Piezas) p.PuntoDeLectura = pos + frente * 0.8f;
			// Starts the turntable with the first piece already facing the stop point.
			yawGiro = YawParaFrente(Piezas[0]);
		}

		// 6. Tendedero de dos órdenes de láminas colgadas de un cable.
		void Tendedero()
		{
			var madera = mat.Color(new Color(0.5f, 0.36f, 0.24f), 0.2f);
			var hierro = mat.Color(new Color(0.25f, 0.25f, 0.27f), 0.6f);
			var huecoMadera = mat.ColorLamina(new Color(0.5f, 0.36f, 0.24f), 0.2f);
			var haz = Centro + izq * 0.6f;
			// Number of columns, rounded up. With 5 pieces n is 3, so the half span is 1.35 + 0.75
			// = 2.1 and the posts stand 4.2 apart.
			int n = (Datos.piezas.Length + 1) / 2;
			float mitad = (n - 1) * 1.35f * 0.5f + 0.75f;
			var haciaGrupo = Formas.MirandoA(haz, haz - izq);
			foreach (float lado in new[] { -1f, 1f })
				Formas.Cilindro(transform, haz + dir * mitad * lado, 0.06f, 3.45f, madera);
			foreach (float alto in new[] { 3.2f, 1.9f })
				Formas.Cubo(transform, haz + Vector3.up * alto, new Vector3(0.012f, 0.012f, mitad * 2f),
					hierro, false, Quaternion.LookRotation(dir));
			for (int i = 0; i < n; i++)
			{
				// Centres the columns on the stand; with n = 3 the offsets are -1.35, 0 and 1.35.
				float tiro = (i - (n - 1) * 0.5f) * 1.35f;
				for (int fila = 0; fila < 2; fila++)
				{
					// Even indices hang on the upper wire and odd ones on the lower wire; an odd
					// count leaves the last lower slot empty.
					int k = 2 * i + fila;
					if (k >= Datos.piezas.Length) break;
					bool alta = fila == 0;
					float alto = alta ? 0.92f : 0.6f;
					var centro = haz + dir * tiro + Vector3.up * (alta ? 3.17f : 1.87f);
					var pieza = Nueva(Datos.piezas[k], Estilo.Lamina, alto, 0.012f, transform, centro, haciaGrupo, cuelga: true);
					pieza.Mece = true;
					foreach (float x in new[] { -0.22f, 0.22f })
						Formas.Cubo(pieza.Raiz, new Vector3(x * pieza.Ancho, 0f, -0.01f), new Vector3(0.03f, 0.09f, 0.03f), huecoMadera, false);
					// Called after the pegs are added to the piece's root.
					pieza.ActualizarPartes();
					// Upper and lower stands of one column are shifted 0.27 in opposite directions
					// along the path, so they sit side by side.
					var posAtril = haz - izq * 1.8f + dir * (tiro + (alta ? -0.27f : 0.27f));
					Atril(pieza, posAtril, posAtril - izq * 2f, 0.86f);
				}
			}
		}

		// Yaw que lleva la cara de una lámina del plato hasta el lector, sea cual sea el diámetro del círculo.
		float YawParaFrente(Pieza p)
		{
			// Subtracts the piece's own angle on the rim from the target angle of frente, so only
			// direction matters, not radius. For example, a piece at local +z (angle 0) with
			// frente along +x gives 90, and Euler(0, 90, 0) turns local +z to world +x.
			var pos = p.transform.localPosition;
			pos.y = 0f;
			float yaw = Mathf.Atan2(pos.x, pos.z) * Mathf.Rad2Deg;
			return Mathf.Atan2(frente.x, frente.z) * Mathf.Rad2Deg - yaw;
		}

		// Pose en la que aparece una pieza en el foco: plato al borde ya mirando al lector,
		// pedestal de frente; el resto conserva solo su orientación horizontal.
		public void PoseDeInspeccion(Pieza p, out Vector3 pos, out Quaternion rot)
		{
			// The rotating transform exists only for pedestal and platter stops, so other stops
			// always take the last branch.
			if (giratorio != null && EsPlato)
			{
				pos = centroGiro + frente * radioPlato + Vector3.up * (0.08f + p.Alto * 0.5f);
				rot = Quaternion.LookRotation(-frente);
			}
			else if (giratorio != null && p.Indice == 0)
			{
				pos = centroGiro + Vector3.up * p.Alto * 0.5f;
				rot = Quaternion.Euler(0f, yawFrente, 0f);
			}
			else
			{
				// Keeps only the yaw, dropping pitch and roll such as the 8-degree easel tilt.
				pos = p.Foco.position;
				rot = Quaternion.Euler(0f, p.transform.eulerAngles.y, 0f);
			}
		}

		// Punto del suelo a distancia de lectura de una pieza, para llevar al lector delante.
		public Vector3 PuntoDeMirada(Pieza p)
		{
			PoseDeInspeccion(p, out var pos, out var rot);
			// Backs off along the pose's rear by 1.2 times the piece's size plus 0.8; a size of 1
			// gives 2.0. The point is then dropped to ground level.
			var punto = pos + rot * Vector3.back * (p.Tamano * 1.2f + 0.8f);
			punto.y = 0f;
			return punto;
		}

		/// <summary>
		/// Update reads this to decide whether to ease the turntable instead of spinning it.
		/// </summary>
		public void EmpezarInspeccion(Pieza p) { enFoco = p; }

		public void TerminarInspeccion()
		{
			// Straightens the piece that was in focus before clearing it.
			if (enFoco != null) enFoco.Enderezar();
			enFoco = null;
		}

		/// <summary>
		/// These are set only by the pedestal and platter layouts; frente stays zero on a pedestal,
		/// where only the platter branches would read it.
		/// </summary>
		Transform giratorio;
		Vector3 centroGiro, frente;
		float yawGiro, velGiro, giroLibre, yawFrente;
		Pieza enFoco;
		Material cartelaCompartida;
		Pieza enCartela;
		float proximaRevision;

		void Update()
		{
			if (giratorio == null) return;
			// Easing happens only for platter pieces or the pedestal's first piece; focusing a
			// pedestal side sheet leaves the turntable spinning.
			if (enFoco != null && (EsPlato || enFoco.Indice == 0))
				yawGiro = Mathf.SmoothDampAngle(yawGiro, EsPlato ? YawParaFrente(enFoco) : yawFrente, ref velGiro, 0.7f);
			else
			{
				yawGiro += giroLibre * Time.deltaTime;
				// Clearing the damping velocity makes the next focus ease in from rest instead of
				// carrying old speed.
				velGiro = 0f;
			}
			giratorio.rotation = Quaternion.Euler(0f, yawGiro, 0f);
			// La cartela compartida sigue a la pieza que en cada instante mira de cara al visitante.
			if (cartelaCompartida != null && Time.time >= proximaRevision)
			{
				proximaRevision = Time.time + 0.25f;
				Pieza mejor = null;
				// Starts below -1, the lowest possible dot product, so the first piece checked
				// always becomes the best so far.
				float alineada = -2f;
				foreach (var q in Piezas)
				{
					var hacia = q.transform.position - centroGiro;
					hacia.y = 0f;
					float c = Vector3.Dot(hacia.normalized, frente);
					if (c > alineada) { alineada = c; mejor = q; }
				}
				// Retextures only when the facing piece changes, at most every 0.25 seconds.
				if (mejor != enCartela && mejor != null)
				{
					enCartela = mejor;
					cartelaCompartida.mainTexture = texturas[mejor.Datos.id].cartela;
				}
			}
		}
	}

	// Texturas ya cargadas de una pieza.
	public class TexturasPieza
	{
		/// <summary>
		/// Atril and Update read only the label texture from this set.
		/// </summary>
		public Texture2D impresion, silueta, dorso, cartela, estandarte, estandarteDorso;
	}
}
