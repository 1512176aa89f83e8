stubs/camera.so: stubs/camera.c
	gcc -shared -fPIC -o $@ $< -ldl -lpthread

test: stubs/camera.so
	LD_PRELOAD=$(CURDIR)/stubs/camera.so xvfb-run -a dotnet test tests

run: stubs/camera.so
	dotnet build src
	LD_PRELOAD=$(CURDIR)/stubs/camera.so mono src/bin/Debug/net48/RemoView1.exe

.PHONY: test run
