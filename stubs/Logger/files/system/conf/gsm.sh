period=60
pin=
apn=internet.m2m
