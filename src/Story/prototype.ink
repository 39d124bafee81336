// The prototype scene's story, played by InkHandler: a short stop on the road that calls every
// function the prototype binds and offers each kind of choice it knows.
// Compile with: node src/Story/compile.js src/Story/prototype.ink src/Story/prototype.json

// Watched by the prototype (the money and day label); choiceObject is set by the object choice.
VAR money = 0
VAR day = 0
VAR choiceObject = ""

EXTERNAL initUnity()
EXTERNAL get(path)
EXTERNAL set(path, value)
EXTERNAL rem(path)
EXTERNAL query(value, key, path)
EXTERNAL count(queryId)
EXTERNAL qget(queryId, resultId, path)
EXTERNAL qset(queryId, resultId, path, value)
EXTERNAL drawEventExt()
EXTERNAL addEventExt(path, weight, minCooldown, maxCooldown, minObsolescence, maxObsolescence)
EXTERNAL schedEventExt(path, priority, minCooldown, maxCooldown, minObsolescence, maxObsolescence)
EXTERNAL remEventExt(id)
EXTERNAL newChar(template, instance, temporary)

~ initUnity()
-> camp

=== camp ===
~ day = 1
~ money = 10
~ newChar("guide", "Sal", false)
~ set("bag", "@folder")
~ set("bag.coins", 3)
<guide>Day one. The caravan rests by a dry well.
Your purse holds {money} crowns, and the {get("bag")} at your belt {get("bag.coins")} old coins.@
~ rem("bag.coins")
~ temp wooden = query(1.0, "wooden", "")
~ qset(wooden, 0, "price", 6.0)
You own {count(wooden)} wooden things; the {qget(wooden, 0, "name")} is now worth {qget(wooden, 0, "price")} crowns. The old coins are {get("bag.coins"):still there|gone}.
A wooden door lies across the mouth of the well.
* [@door] -> door
* [Walk on] -> road

=== door ===
You lift the door. Below it, a lantern burns with a blue fire.
Your owl stirs: a rune of fire would put it out.
* [OWLDROP fire] -> fire_out
* [Leave it burning] -> road

=== fire_out ===
The blue fire dies. A gust of wind lifts the ashes.
* [OWLGRAB wind=gust] -> wind_taken
* [Let it pass] -> road

=== wind_taken ===
The gust folds into a new rune in your hand.
-> road

=== road ===
~ day = day + 1
The caravan takes the road again.
~ temp next = drawEventExt()
-> next

=== storm ===
A sandstorm hides the road for an hour.
-> trader

=== ruins ===
Ruins stand beside the road, half buried.
-> trader

=== trader ===
~ addEventExt(-> storm, 2.0, 1, 3, -1, 0)
~ schedEventExt(-> ruins, 1, 2, 3, -1, 0)
~ remEventExt(-1)
A trader waves from her cart. She wants something wooden worth at least two crowns.
* [Give OBJ:wooden&price>=2:] -> traded
* [Ride past] -> night

=== traded ===
~ rem(choiceObject)
~ money = money + 3
You hand over the {choiceObject}. The trader pays three crowns.
-> night

=== night ===
~ day = day + 1
Night falls on day {day}. The prototype ends here.
-> END
