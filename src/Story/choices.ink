// Choices and the bound functions (jobs 4 and 5).
// Each bound function is called here twice: as an EXTERNAL (ext_...) and as a "$Name:args" line,
// whose result comes back in OUTPUT_0.
EXTERNAL ext_SetValue(obj, path, value)
EXTERNAL ext_IncrementValue(obj, path, value)
EXTERNAL ext_GetValue(obj, path)
EXTERNAL ext_UseChar(alias, id)
EXTERNAL ext_PurgeChar()
EXTERNAL ext_GetCharInventory(alias)
EXTERNAL ext_CountObj(inventory, name)
EXTERNAL ext_HasObj(inventory, obj)
EXTERNAL ext_Query(inventory, request)
EXTERNAL ext_QueryCount(query)
EXTERNAL ext_QueryGet(query, number)
EXTERNAL ext_CombineQueries(queryA, queryB)
EXTERNAL ext_SubtractQueries(queryA, queryB)
EXTERNAL ext_DrawEvent(deck)
EXTERNAL ext_DiscardEvent(id)
EXTERNAL ext_NewToken(event, weight, minCooldown, maxCooldown, minObso, maxObso, deck, duration)
EXTERNAL ext_NewTicket(event, prio, minCooldown, maxCooldown, minObso, maxObso, deck, duration)
EXTERNAL ext_NewWeightedDeck(name, parentDeck, weight, oneTime)
EXTERNAL ext_NewShuffledDeck(name, parentDeck, weight, oneTime)
EXTERNAL ext_Random(x, y)
EXTERNAL ext_Floor(f)

// The peddler's pack (an inventory id) and the decks of fireside tales.
VAR pack = -1
VAR campfire = 0
VAR tales = 0

=== choices_tour ===
{ pack < 0:
    ~ temp peddler = ext_NewChar("peddler", "peddler", true)
    ~ pack = ext_GetCharInventory("peddler")
    ~ stock(pack, 6)
}
// The aliases point at the companions themselves, so that <=not bob> can leave Bob out.
~ ext_UseChar("bob", ext_GetObj(COMPANIONS, "chr_bob", 0))
$UseChar:ada,{ext_GetObj(COMPANIONS, "chr_ada", 0)}
The others sit by the fire. Ada keeps glancing at the old well by the road.
+ [@well] -> well
+ [<bob>Ask Bob for a story] -> story
+ [<ada>Give Ada something to eat OBJ:edible>0&inappropriate=1:] -> fed
+ [COMPANION:ada:Ask Ada to grease the wheels] -> companion
+ [Rummage in the peddler's pack OBJ:all,FROM {pack}:] -> rummaged
+ [Ask for a light] -> light
+ [Let the cat sniff the bags] -> cat
+ [Count the supplies] -> supplies
+ [OWL DROP fire] -> choices_tour
+ [Back to the caravan]
    ~ ext_PurgeChar()
    -> camp

= well
The shaft is dry. A rope could reach the bottom, if anything is down there.
-> choices_tour

= story
<=nochoice 1>Let someone else tell it, Bob.
<=notlast 1>Fine. Once, the caravan drove all night and never left the dune.
<=not bob,not ada,?>And everyone laughs.
~ TIME_HOUR = TIME_HOUR + 0.5
<FEEDBACK:TIME_HOUR>
-> choices_tour

= fed
You hand Ada the {CHOICE_NAME_RAW}.
{ CHOICE_INAPPROPRIATE:
    <ada>This is not food!
    ~ G_CONSISTENCY = G_CONSISTENCY - 1.0
    <FEEDBACK:G_CONSISTENCY>
- else:
    <ada>Thank you!
    ~ ext_RemoveObj(INVENTORY, CHOICE_OBJECT)
    <FEEDBACK:LOOSE_ITEM>
}
-> choices_tour

= companion
<ada>The wheels will run smoother now.
~ G_CARAVAN_SPEED = G_CARAVAN_SPEED + 0.25
-> choices_tour

= rummaged
You find a {CHOICE_NAME_RAW} in the pack and put it back.
-> choices_tour

= light
Bob wants to read by the fire.
+ [Lend him something bright OBJ:brightness>0:] You lend him the {CHOICE_NAME_RAW}. -> choices_tour
+ [CONDITIONAL:MIN=1,MAX=9:Keep your light for yourself] -> choices_tour
+ [CONDITIONAL:MIN=0,MAX=0:Tell him you have no light] He burns an old rune to read by.
    ~ RUNES_LEFT = RUNES_LEFT - 1
    -> choices_tour

= cat
Ada's cat sniffs at your bags.
+ [Offer it a mouse OBJ:fauna:] -> choices_tour
+ [FALLBACK] The cat finds nothing it likes and walks off.
- -> choices_tour

= supplies
// Objects and their values.
~ temp lamp = ext_NewObj("lamp")
~ ext_SetValue(lamp, "price", 9.5)
~ ext_IncrementValue(lamp, "price", 1)
~ temp price = ext_GetValue(lamp, "price")
A new lamp costs {price}.
$NewObj:lamp
~ temp second = OUTPUT_0
$SetValue:{second},description,a dented lamp
$SetValue:{second},price,4.5
$IncrementValue:{second},price,1
$GetValue:{second},description
~ temp dented = OUTPUT_0
$NewObj:rope
$SetSpecialValue:{OUTPUT_0},frayed,yes
$GetSpecialValue:{OUTPUT_0},frayed
The second one is {dented} worth {ext_GetValue(second, "price")}; the spare rope is frayed: {OUTPUT_0}.
// Inventories.
~ temp axes = ext_CountObj(INVENTORY, "itm_axe")
~ temp axe = ext_GetObj(INVENTORY, "itm_axe", 0)
~ temp has = ext_HasObj(INVENTORY, axe)
$CountObj:{INVENTORY},itm_banana
You have {axes} axe ({has}) and {OUTPUT_0} banana.
~ ext_AddObj(INVENTORY, lamp)
<FEEDBACK:GAIN_ITEM>
$GetObj:{INVENTORY},itm_lamp,0
$HasObj:{INVENTORY},{OUTPUT_0}
~ has = OUTPUT_0
$NewObj:bread
$AddObj:{pack},{OUTPUT_0}
$RemObj:{pack},{OUTPUT_0}
The lamp is yours ({has}); the peddler takes his bread back ({OUTPUT_0}).
// Queries.
~ temp tools = ext_Query(INVENTORY, "price>2.5&wooden")
~ temp tool = ext_GetValue(ext_QueryGet(tools, 0), "name")
~ temp food = ext_Query(INVENTORY, "edible>0")
~ temp both = ext_CombineQueries(tools, food)
~ temp rest = ext_SubtractQueries(both, tools)
The wooden tool is the {tool}; {ext_QueryCount(both)} things are tools or food, {QUERY_COUNT} of them food.
$Query:{INVENTORY},metallic&price>=8
$QueryGet:{OUTPUT_0},0
$GetValue:{OUTPUT_0},name
~ tool = OUTPUT_0
$CombineQueries:{tools},{rest}
$SubtractQueries:{OUTPUT_0},{food}
$QueryCount:{OUTPUT_0}
The costly metal thing is the {tool}; {OUTPUT_0} tool is not food.
// Characters.
~ temp stranger = ext_NewChar("stranger", "peddler", true)
$NewChar:hermit,peddler,true
$GetCharInventory:hermit
$CountObj:{OUTPUT_0},itm_cat
<stranger>I carry {ext_CountObj(ext_GetCharInventory("stranger"), "itm_lamp")} lamp, the hermit {OUTPUT_0} cat.
$PurgeChar
// Random and Floor.
~ temp roll = ext_Random(3, 7)
$Random:3,7
~ temp same = roll == OUTPUT_0
~ temp whole = ext_Floor(2.7)
$Floor:-2.5
The dice say {same}; 2.7 floors to {whole} and -2.5 to {OUTPUT_0}.
// Events and decks: an interlude, an encounter, then the fireside tales (once).
~ temp event = ext_DrawEvent(INTERLUDES_DECK)
-> event ->
$DrawEvent:{ENCOUNTERS_DECK}
~ event = OUTPUT_0
-> event ->
{ campfire == 0:
    -> tales_once ->
}
-> choices_tour

= tales_once
~ campfire = ext_NewWeightedDeck("campfire", INTERLUDES_DECK, 0, 0)
$NewShuffledDeck:tales,{campfire},0,false
~ tales = OUTPUT_0
~ ext_NewTicket(-> tale_river, 5, 0, 0, -1, -1, tales, 2)
$NewTicket:tale_stars,1,0,0,-1,-1,{tales},1.5
~ ext_NewToken(-> tale_fox, 1, -1, -1, -1, -1, campfire, 1)
$NewToken:tale_owl,2,-1,-1,-1,-1,{campfire},1
$NewWeightedDeck:embers,{campfire},0,1
// Tickets come first, by priority; then the tokens, by weight.
~ temp event = ext_DrawEvent(tales)
-> event ->
$DrawEvent:{tales}
~ event = OUTPUT_0
-> event ->
~ event = ext_DrawEvent(campfire)
-> event ->
~ ext_DiscardEvent(LAST_EVENT_ID)
~ event = ext_DrawEvent(campfire)
-> event ->
$DiscardEvent:{LAST_EVENT_ID}
~ ext_DrawEvent(campfire)
{ LAST_EVENT_ID < 0:
    The fire burns low: every tale is told.
}
->->

=== function stock(inventory, count)
{ count > 0:
    ~ ext_AddObj(inventory, ext_NewObj("rope"))
    ~ stock(inventory, count - 1)
}

// Events are tunnels: divert to one with -> event ->.
=== encounter_wolves ===
Wolves howl somewhere behind the dunes.
->->

=== encounter_peddler ===
A peddler waves from a passing cart.
->->

=== interlude_song ===
Bob hums a song from his village.
->->

=== tale_river ===
<bob>Once, a river ran backwards for a whole day.
->->

=== tale_stars ===
<ada>The stars over the dunes are older than the road.
->->

=== tale_fox ===
<bob>A fox once stole our kettle.
->->

=== tale_owl ===
<ada>An owl reads the runes better than any of us.
->->
