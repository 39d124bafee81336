// Trade (job 7).
=== trade ===
Nobody is selling today.
-> camp
